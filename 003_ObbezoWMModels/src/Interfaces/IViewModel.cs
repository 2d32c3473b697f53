/*
 * Minimal view model contract exposing a title and a loading flag.
 */
namespace Obbezo.WM.Models.Interfaces
{
    public interface IViewModel
    {
        string Title { get; }
        bool IsLoading { get; }
    }
}
