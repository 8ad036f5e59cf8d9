/*
 * Shows one guestbook view model at a time from a bound list and lets the user page through it.
 * The ViewModels and CurrentModel properties each have a change handler. Both handlers keep a
 * private index matched to the current model's position in the list, and both display through
 * ChangeContentViewVisibility. That method points the header labels and either the single-day or
 * multi-day view at the model and switches which view is visible. ChangeView moves the index
 * within the list's bounds and sets CurrentModel. On compact screens the constructor also adds a
 * toolbar item bound to MoreToolbarCommand.
 */
namespace DorveRex.XForms
{
    using DorveRex.Core;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
	using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
	public partial class Guestbook : Xamarin.Forms.StackLayout
    {
        /// <summary>
        /// Position of the displayed model in ViewModels. It is -1 when the list is empty or does
        /// not contain the model, and it starts at 0.
        /// </summary>
        private int currentViewIndex;

        public static readonly BindableProperty ViewModelsProperty = BindableProperty.Create("ViewModels", typeof(IList), typeof(Guestbook), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            ViewModelsChanged(bindable, (IList)oldValue, (IList)newValue);
        });
        public IList ViewModels
        {
            get { return (IList)GetValue(ViewModelsProperty); }
            set { SetValue(ViewModelsProperty, value); }
        }

        public static readonly BindableProperty CurrentModelProperty = BindableProperty.Create("CurrentModel", typeof(object), typeof(Guestbook), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            CurrentModelChanged(bindable, oldValue, newValue);
        });
        public object CurrentModel
        {
            get { return GetValue(CurrentModelProperty); }
            set { SetValue(CurrentModelProperty, value); }
        }

        public static readonly BindableProperty ToolbarItemsProperty = BindableProperty.Create("ToolbarItems", typeof(IList<ToolbarItem>), typeof(Guestbook));
        public IList<ToolbarItem> ToolbarItems
        {
            get { return (IList<ToolbarItem>)GetValue(ToolbarItemsProperty); }
            set { SetValue(ToolbarItemsProperty, value); }
        }

        public Guestbook()
        {
            // The list is created here so that the compact-screen item below has somewhere to go.
            ToolbarItems = new List<ToolbarItem>();

            InitializeComponent();

            if (Core.Configuration.Current.CurrentScreenSize == Core.Configuration.ScreenSize.CompactScreen)
            {
                ToolbarItem moreOptionsToolbarItem = new ToolbarItem
                {
                    Text = "",
                    IconImageSource = ImageSource.FromFile("toolbar_more"),
                    Order = ToolbarItemOrder.Primary
                };
                moreOptionsToolbarItem.SetBinding(MenuItem.CommandProperty, new Binding("MoreToolbarCommand"));

                ToolbarItems.Add(moreOptionsToolbarItem);
            }
        }

        private static void ViewModelsChanged(BindableObject bindable, IList oldval, IList newval)
        {
            Guestbook thisElement = bindable as Guestbook;
            if (thisElement != null && newval != null)
            {
                // If the current model is still in the new list, it stays on screen at its new
                // position. Otherwise the first item is shown, but CurrentModel itself is left
                // unchanged.
                if(thisElement.CurrentModel != null && newval.Contains(thisElement.CurrentModel))
                {
                    thisElement.currentViewIndex = newval.IndexOf(thisElement.CurrentModel);
                    thisElement.ChangeContentViewVisibility(thisElement.CurrentModel);
                } 
                else
                {
                    // An empty list gives -1, and whatever was on screen before stays there.
                    thisElement.currentViewIndex = newval.Count > 0 ? 0 : -1;
                    if (newval.Count > 0)
                    {
                        thisElement.ChangeContentViewVisibility(newval[0]);
                    }
                }
            }
        }

        private static void CurrentModelChanged(BindableObject bindable, object oldval, object newval)
        {
            Guestbook thisElement = bindable as Guestbook;
            // A null model or an unset list is ignored, and the previous view stays.
            if (thisElement != null && newval != null && thisElement.ViewModels != null)
            {
                int thisModelIndex = thisElement.ViewModels.IndexOf(newval);
                // ChangeView moves the index before it sets CurrentModel, so its own assignment
                // lands here with equal indexes and is skipped. ChangeView then updates the view
                // itself.
                if(thisElement.currentViewIndex != thisModelIndex)
                {
                    thisElement.currentViewIndex = thisModelIndex;
                    // A model that is not in the list sets the index to -1 but leaves the view as
                    // it was.
                    if(thisElement.currentViewIndex >= 0)
                    {
                        thisElement.ChangeContentViewVisibility(newval);
                    }
                }
            }
        }

        /// <summary>
        /// ViewModels must not be null here. With three items, going forward from index 2 does
        /// nothing because 3 &lt; 3 is false. Going back from 0 does nothing as well. Going forward
        /// from -1 moves to 0.
        /// </summary>
        private void ChangeView(bool forward)
        {
            if (forward)
            {
                if ((currentViewIndex + 1) < ViewModels.Count)
                {
                    currentViewIndex++;
                    CurrentModel = ViewModels[currentViewIndex];

                    ChangeContentViewVisibility(ViewModels[currentViewIndex]);
                }
            }
            else
            {
                if (currentViewIndex - 1 >= 0)
                {
                    currentViewIndex--;
                    CurrentModel = ViewModels[currentViewIndex];

                    ChangeContentViewVisibility(ViewModels[currentViewIndex]);
                }
            }
        }

        /// <summary>
        /// The header labels get the model in both branches. A model of any other type changes
        /// nothing.
        /// </summary>
        private void ChangeContentViewVisibility(object model)
        {
            if (model is GuestbookDateRangeVM range)
            {
                HeaderTitleLabel.BindingContext = model;
                HeaderDateLabel.BindingContext = model;
                MultipleDayView.BindingContext = model;
                SingleDayView.IsVisible = false;
                MultipleDayView.IsVisible = true;
            }
            else if (model is GuestbookDayVM day)
            {
                SingleDayView.BindingContext = model;
                HeaderTitleLabel.BindingContext = model;
                HeaderDateLabel.BindingContext = model;

                SingleDayView.IsVisible = true;
                MultipleDayView.IsVisible = false;
            }
        }
	}
}
