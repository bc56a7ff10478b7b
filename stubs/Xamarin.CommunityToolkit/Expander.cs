// Stand-in for Xamarin.CommunityToolkit's Expander (the package is not served here): a header
// and a content below it that is shown only while IsExpanded; tapping the header toggles it.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>
    /// Imitates the toolkit's Expander as a StackLayout with no spacing, with the header first and
    /// the content after it; unlike the toolkit, it expands and collapses with no animation.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class Expander : StackLayout
    {
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((Expander)bindable).Arrange());

        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander),
            propertyChanged: (bindable, oldValue, newValue) => ((Expander)bindable).Arrange());

        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander),
            propertyChanged: (bindable, oldValue, newValue) => ((Expander)bindable).Arrange());

        readonly TapGestureRecognizer headerTap;

        public Expander()
        {
            Spacing = 0;
            headerTap = new TapGestureRecognizer { Command = new Command(() => IsExpanded = !IsExpanded) };
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public View Header
        {
            get => (View)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        void Arrange()
        {
            if (Header != null && !Children.Contains(Header))
            {
                Header.GestureRecognizers.Add(headerTap);
                Children.Insert(0, Header);
            }
            if (Content != null)
            {
                if (!Children.Contains(Content))
                    Children.Add(Content);
                Content.IsVisible = IsExpanded;
            }
        }
    }
}
