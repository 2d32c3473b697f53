/*
 * Clears a CollectionView's selection whenever it changes, so items never stay selected; it
 * subscribes on attach and unsubscribes on detach.
 */
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Controls;
using Page = Microsoft.Maui.Controls.Page;

namespace Obbezo.WM.Behaviors;

public class CollectionViewDeselectBehavior : Behavior<CollectionView>
{
    /// <summary>
    /// The view this behavior is attached to, used by the handler and on detach.
    /// </summary>
    private CollectionView? collectionView;

    protected override void OnAttachedTo(CollectionView bindable)
    {
        base.OnAttachedTo(bindable);
        collectionView = bindable;
        if(collectionView is not null) collectionView.SelectionChanged += Bindable_ItemSelected;
    }

    private void Bindable_ItemSelected(object? sender, SelectionChangedEventArgs e)
    {
        // Resetting to null raises SelectionChanged again, which re-enters this handler.
        collectionView!.SelectedItem = null;
    }

    protected override void OnDetachingFrom(CollectionView bindable)
    {
        // Unsubscribing drops the view's reference to this handler.
        if(collectionView is not null) collectionView.SelectionChanged -= Bindable_ItemSelected;
        base.OnDetachingFrom(bindable);
    }
}
