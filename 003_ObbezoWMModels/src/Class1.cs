/*
 * Declares an empty public class with no members in the models namespace.
 */
using Newtonsoft.Json;
using SQLite;
using Obbezo.WM.Models.Classes;

namespace Obbezo.WM.Models
{
    public class Class1
    {
    }
}
