/*
 * Builds the discount RV park directory page in code as an eight-row grid: a logo, a header with a
 * back link, intro text, a learn-more link, a collapsible search form, a location spinner, a
 * summary of active filters and the results list. Most text, visibility, selections and commands
 * are bound to property paths on the inherited BindingContext, so the page shows whatever state
 * that object exposes. Taps, radio changes and keyword unfocus go to event handlers instead. Three
 * static helpers build the repeated drop-down icon, search button and filter label.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Views;
using IxbeVan.Models;
using Syncfusion.Maui.Core;

namespace IxbeVan.Views.Directories;

public partial class DiscountParksPage : ContentPage
{
    private Frame LogoFrame;
    private Image LogoFrameImage;
    private Label BackToDirectoriesLabel;
    private TapGestureRecognizer BackToDirectoriesTap;
    private Label ParksPageLabel1;
    private Label ParksPageLabel2;
    private FontImageSource ShowLearnMoreImage;
    private TapGestureRecognizer ShowLearnMoreTap;
    private Label EveryoneLabel;
    private FontImageSource LearnMoreImage;
    private Label LearnMoreLabel;
    private TapGestureRecognizer LearnMoreTap;
    private Expander MyExpander;
    private Frame SearchExpanderFrame;
    private FontImageSource SearchExpanderImage1;
    private Label SearchExpanderLabel;
    private FontImageSource SearchExpanderImage2;
    private VerticalStackLayout ParksPopupStackLayout;
    private StackLayout searchRadioButtonGroup;
    private RadioButton byStateRadio;
    private RadioButton byKeywordWithStateRadio;
    private RadioButton byKeywordNoStateRadio;
    private RadioButton byParksNearMeRadio;
    private StackLayout SearchKeywordStackLayout;
    private Label SearchKeywordLabel;
    private SfTextInputLayout SearchKeywordLayout;
    private Entry SearchKeywordEntry;
    private StackLayout StateStackLayout;
    private Label StateLabel;
    private SfTextInputLayout StatePicker1;
    private Picker StatePicker2;
    private StackLayout OrderByStackLayout;
    private SfTextInputLayout OrderPicker1;
    private Picker OrderPicker2;
    private StackLayout FiftyPercentStackLayout;
    private CheckBox FiftyPercentCheck;
    private Button SearchButton;
    private Button SearchNearMeButton;
    private ActivityIndicator LocationActivityIndicator;
    private Label KeywordLabel;
    private Label StateCountyLabel;
    private Label OrderByLabel;
    private Label DiscountsOnlyLabel;
    private Label MilesWithinLabel;
    private Label ClearLabel;
    private TapGestureRecognizer ClearTapGesture;
    private ListView DiscountParksListView;

    public DiscountParksPage()
    {
        InitializeComponent();
        // Setting this property makes a tap outside an input control dismiss the soft keyboard.
        SetValue(HideSoftInputOnTappedProperty, true);
        // The Shell navigation bar is hidden, so the "< Directories" label in row 1 is the page's
        // visible back control.
        SetValue(Shell.NavBarIsVisibleProperty, false);
        Title = "DiscountParksPage";
    }

    /// <summary>
    /// Creates every control, stores it in its field, and assigns Content last. Seven Auto rows
    /// size to their content, and the final Star row gives the results list all the remaining
    /// height.
    /// </summary>
    private void InitializeComponent()
    {
        var darkBlue = (Color)Application.Current.Resources["SKPDarkBlue"];
        var linkBlue = Color.FromArgb("#2196F3");
        var smallIconSize = Device.GetNamedSize(NamedSize.Small, typeof(FontImageSource));
        var mediumLabelSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
        var mediumRadioSize = Device.GetNamedSize(NamedSize.Medium, typeof(RadioButton));

        var mainGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)),
            Margin = new Thickness(0, 0, 0, 0)
        };

        // Logo
        LogoFrameImage = new Image
        {
            HorizontalOptions = LayoutOptions.Center,
            Source = ImageSource.FromFile("logosmall.png")
        };
        LogoFrame = new Frame
        {
            HeightRequest = 30,
            Padding = new Thickness(0),
            CornerRadius = 0,
            BorderColor = Colors.White,
            HasShadow = false,
            Margin = new Thickness(0, 0, 0, 0),
            Content = LogoFrameImage
        };
        mainGrid.Add(LogoFrame, 0, 0);

        // Page header
        BackToDirectoriesLabel = new Label
        {
            Text = "< Directories",
            FontSize = 20,
            TextColor = linkBlue,
            Margin = new Thickness(0, 5, 0, 0)
        };
        BackToDirectoriesTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        BackToDirectoriesTap.Tapped += BackToDirectoriesTap_Tapped;
        BackToDirectoriesLabel.GestureRecognizers.Add(BackToDirectoriesTap);

        ParksPageLabel1 = new Label
        {
            Text = "Discount RV Parks",
            FontSize = 28,
            FontAttributes = FontAttributes.Bold,
            Margin = new Thickness(0, -2, 0, 0),
            TextColor = darkBlue
        };

        ParksPageLabel2 = new Label
        {
            Text = "Directory",
            FontSize = 28,
            FontAttributes = FontAttributes.Bold,
            Margin = new Thickness(0, -10, 0, 0),
            TextColor = darkBlue
        };

        ShowLearnMoreImage = new FontImageSource
        {
            FontFamily = "FAR",
            Glyph = "\uF05A",
            Size = smallIconSize
        };
        ShowLearnMoreImage.SetBinding(FontImageSource.ColorProperty, "LearnMoreDropDown");
        var showLearnMoreIcon = new Image
        {
            Margin = new Thickness(0, 0, 20, 0),
            HeightRequest = 16,
            WidthRequest = 16,
            HorizontalOptions = LayoutOptions.EndAndExpand,
            Source = ShowLearnMoreImage
        };
        ShowLearnMoreTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        ShowLearnMoreTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowLearnMoreCommand");
        showLearnMoreIcon.GestureRecognizers.Add(ShowLearnMoreTap);

        var directoryTitleLayout = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Children = { ParksPageLabel2, showLearnMoreIcon }
        };
        var headerLayout = new StackLayout
        {
            Margin = new Thickness(30, 0, 30, 0),
            Children = { BackToDirectoriesLabel, ParksPageLabel1, directoryTitleLayout }
        };
        mainGrid.Add(headerLayout, 0, 1);

        // Intro paragraph
        EveryoneLabel = new Label
        {
            FontSize = mediumLabelSize,
            Margin = new Thickness(30, 0, 30, 0),
            TextColor = darkBlue,
            Text = "Everyone wants their money to stretch a little further, so we partnered with hundreds of RV parks across the continent to save you 15-50% on camping fees!"
        };
        EveryoneLabel.SetBinding(IsVisibleProperty, "ParagraphVisible");
        mainGrid.Add(EveryoneLabel, 0, 2);

        // Learn more link
        LearnMoreImage = new FontImageSource
        {
            FontFamily = "FAR",
            Glyph = "\uF05A",
            Size = smallIconSize,
            Color = linkBlue
        };
        var learnMoreIcon = new Image
        {
            Margin = new Thickness(0, 0, 0, 0),
            HeightRequest = 16,
            WidthRequest = 16,
            Source = LearnMoreImage
        };
        LearnMoreLabel = new Label
        {
            Text = "Learn More or Suggest a Park",
            FontSize = 16,
            TextColor = linkBlue,
            Margin = new Thickness(5, 0, 10, 0)
        };
        LearnMoreTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        LearnMoreTap.Tapped += LearnMoreTap_Tapped;
        LearnMoreLabel.GestureRecognizers.Add(LearnMoreTap);

        var learnMoreLayout = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.End,
            Margin = new Thickness(0, 0, 30, 0),
            Children = { learnMoreIcon, LearnMoreLabel }
        };
        learnMoreLayout.SetBinding(IsVisibleProperty, "LearnMoreVisible");
        mainGrid.Add(learnMoreLayout, 0, 3);

        // Search expander
        MyExpander = new Expander
        {
            Margin = new Thickness(30, 0, 0, 0)
        };
        MyExpander.SetBinding(Expander.IsExpandedProperty, "ExpanderExpanded", BindingMode.TwoWay);
        MyExpander.SetBinding(Expander.CommandProperty, "HideParagraphCommand");

        SearchExpanderImage1 = new FontImageSource
        {
            FontFamily = "FAR",
            Glyph = "\uF002",
            Size = smallIconSize,
            Color = darkBlue
        };
        var searchIcon = new Image
        {
            Margin = new Thickness(10, 0, 8, 0),
            HeightRequest = 18,
            WidthRequest = 18,
            Source = SearchExpanderImage1
        };

        SearchExpanderLabel = new Label
        {
            Text = "Search the Directory",
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(10, 5, 0, 5),
            FontSize = 16,
            FontAttributes = FontAttributes.None,
            TextColor = darkBlue
        };

        SearchExpanderImage2 = new FontImageSource
        {
            FontFamily = "FAR",
            Glyph = "\uF078",
            Size = smallIconSize,
            Color = darkBlue
        };
        var expandArrowIcon = new Image
        {
            Margin = new Thickness(10, 0, 8, 0),
            HeightRequest = 15,
            WidthRequest = 15,
            HorizontalOptions = LayoutOptions.EndAndExpand,
            Source = SearchExpanderImage2
        };
        var rotateArrowTrigger = new DataTrigger(typeof(Image))
        {
            Binding = new Binding("IsExpanded", source: MyExpander),
            Value = "True"
        };
        rotateArrowTrigger.Setters.Add(new Setter { Property = RotationProperty, Value = 180d });
        expandArrowIcon.Triggers.Add(rotateArrowTrigger);

        SearchExpanderFrame = new Frame
        {
            Padding = new Thickness(0),
            CornerRadius = 5,
            Margin = new Thickness(0, 5, 20, 10),
            IsVisible = true,
            BorderColor = darkBlue,
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Padding = new Thickness(2),
                Margin = new Thickness(0, 0, 0, 0),
                Children = { searchIcon, SearchExpanderLabel, expandArrowIcon }
            }
        };
        MyExpander.Header = SearchExpanderFrame;

        ParksPopupStackLayout = new VerticalStackLayout();

        // Search mode
        searchRadioButtonGroup = new StackLayout
        {
            Margin = new Thickness(0, 0, 0, 0)
        };
        RadioButtonGroup.SetGroupName(searchRadioButtonGroup, "searching");
        searchRadioButtonGroup.SetBinding(RadioButtonGroup.SelectedValueProperty, "RadioButtonSelection");

        byStateRadio = new RadioButton
        {
            Content = "Search by State Only",
            IsChecked = true,
            Margin = new Thickness(0, -2, 0, 0),
            FontSize = mediumRadioSize,
            Value = "byState"
        };
        byStateRadio.CheckedChanged += RadioButton_CheckedChanged;
        searchRadioButtonGroup.Children.Add(byStateRadio);

        byKeywordWithStateRadio = new RadioButton
        {
            Content = "Search by Keyword/ with State",
            Margin = new Thickness(0, -6, 0, 0),
            FontSize = mediumRadioSize,
            Value = "byKeywordWithState"
        };
        byKeywordWithStateRadio.CheckedChanged += RadioButton_CheckedChanged;
        searchRadioButtonGroup.Children.Add(byKeywordWithStateRadio);

        byKeywordNoStateRadio = new RadioButton
        {
            Content = "Search by Keyword/ no State",
            Margin = new Thickness(0, -6, 0, 0),
            FontSize = mediumRadioSize,
            Value = "byKeywordNoState"
        };
        byKeywordNoStateRadio.CheckedChanged += RadioButton_CheckedChanged;
        searchRadioButtonGroup.Children.Add(byKeywordNoStateRadio);

        byParksNearMeRadio = new RadioButton
        {
            Content = "Parks Near My Current Location",
            Margin = new Thickness(0, -6, 0, 0),
            FontSize = mediumRadioSize,
            Value = "byParksNearMe"
        };
        byParksNearMeRadio.CheckedChanged += RadioButton_CheckedChanged;
        searchRadioButtonGroup.Children.Add(byParksNearMeRadio);

        ParksPopupStackLayout.Children.Add(searchRadioButtonGroup);

        ParksPopupStackLayout.Children.Add(new BoxView
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            HeightRequest = 1,
            Color = Colors.Black,
            Margin = new Thickness(0, 0, 20, 5)
        });

        // Keyword
        SearchKeywordLabel = new Label
        {
            Text = "Keyword:",
            Margin = new Thickness(0, -20, 0, 0),
            FontSize = mediumLabelSize,
            VerticalTextAlignment = TextAlignment.Center,
            TextColor = Colors.Gray
        };

        SearchKeywordEntry = new Entry
        {
            Placeholder = "Optional Keyword",
            Keyboard = Keyboard.Default,
            FontSize = 16,
            IsEnabled = false
        };
        SearchKeywordEntry.SetBinding(Entry.TextProperty, "KeywordEntry");
        SearchKeywordEntry.Unfocused += SearchKeywordEntry_Unfocused;

        SearchKeywordLayout = new SfTextInputLayout
        {
            ContainerType = ContainerType.Filled,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Margin = new Thickness(0, 0, 0, 0),
            ContainerBackground = Brush.White,
            OutlineCornerRadius = 2,
            InputViewPadding = new Thickness(5, 0, 0, 5),
            Content = SearchKeywordEntry
        };

        SearchKeywordStackLayout = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Margin = new Thickness(0, 0, 20, -18),
            Children = { SearchKeywordLabel, SearchKeywordLayout }
        };
        ParksPopupStackLayout.Children.Add(SearchKeywordStackLayout);

        // State / country
        StateLabel = new Label
        {
            Text = "State/Country:",
            Margin = new Thickness(0, -20, 0, 0),
            FontSize = mediumLabelSize,
            VerticalTextAlignment = TextAlignment.Center
        };

        StatePicker2 = new Picker
        {
            FontSize = 16,
            Title = "US State/Country"
        };
        StatePicker2.SetBinding(Picker.SelectedItemProperty, "StatePicker");

        StatePicker1 = new SfTextInputLayout
        {
            ContainerType = ContainerType.Filled,
            IsVisible = true,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Margin = new Thickness(0, 0, 0, 0),
            ContainerBackground = Brush.White,
            OutlineCornerRadius = 2,
            InputViewPadding = new Thickness(5, 0, 0, 5),
            TrailingView = CreateDropDownIcon(smallIconSize),
            Content = StatePicker2
        };

        StateStackLayout = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Margin = new Thickness(0, 0, 20, -18),
            Children = { StateLabel, StatePicker1 }
        };
        ParksPopupStackLayout.Children.Add(StateStackLayout);

        // Order by
        var orderByCaption = new Label
        {
            Text = "Order By:",
            Margin = new Thickness(0, -20, 0, 0),
            FontSize = mediumLabelSize,
            VerticalTextAlignment = TextAlignment.Center
        };

        OrderPicker2 = new Picker
        {
            FontSize = 16,
            Title = "Name"
        };
        OrderPicker2.SetBinding(Picker.SelectedItemProperty, "OrderPicker");

        OrderPicker1 = new SfTextInputLayout
        {
            ContainerType = ContainerType.Filled,
            IsVisible = true,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            ContainerBackground = Brush.White,
            Margin = new Thickness(0, 0, 0, 0),
            OutlineCornerRadius = 2,
            InputViewPadding = new Thickness(5, 0, 0, 5),
            TrailingView = CreateDropDownIcon(smallIconSize),
            Content = OrderPicker2
        };

        OrderByStackLayout = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Margin = new Thickness(0, 0, 20, -15),
            Children = { orderByCaption, OrderPicker1 }
        };
        ParksPopupStackLayout.Children.Add(OrderByStackLayout);

        // 50% discount filter
        FiftyPercentCheck = new CheckBox
        {
            HorizontalOptions = LayoutOptions.Start,
            Margin = new Thickness(20, 0, 0, 0)
        };
        FiftyPercentCheck.SetBinding(CheckBox.IsCheckedProperty, "FiftyPercentChecked");

        FiftyPercentStackLayout = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Margin = new Thickness(0, 0, 0, 0),
            Children =
            {
                FiftyPercentCheck,
                new Label
                {
                    Text = "Show Only 50% Discount Parks",
                    FontSize = 16,
                    Margin = new Thickness(5, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center
                }
            }
        };
        ParksPopupStackLayout.Children.Add(FiftyPercentStackLayout);

        // Search buttons
        SearchButton = CreateSearchButton("SearchDirectoryCommand", darkBlue);
        SearchNearMeButton = CreateSearchButton("ShowNearLocationCommand", darkBlue);

        ParksPopupStackLayout.Children.Add(new StackLayout
        {
            Orientation = StackOrientation.Vertical,
            Margin = new Thickness(0, 5, 20, 0),
            Children = { SearchButton, SearchNearMeButton }
        });

        MyExpander.Content = ParksPopupStackLayout;
        mainGrid.Add(MyExpander, 0, 4);

        // Location spinner
        LocationActivityIndicator = new ActivityIndicator
        {
            Color = Colors.Black,
            HorizontalOptions = LayoutOptions.Center,
            Scale = DeviceInfo.Platform == DevicePlatform.iOS ? 1d
                : DeviceInfo.Platform == DevicePlatform.Android ? 0.7d
                : 0d
        };
        LocationActivityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "SpinnerVisible");
        LocationActivityIndicator.SetBinding(IsVisibleProperty, "SpinnerVisible");
        mainGrid.Add(LocationActivityIndicator, 0, 5);

        // Active filters
        var filtersCaption = new Label
        {
            Text = "Filters: ",
            Margin = new Thickness(40, 0, 0, 0),
            HorizontalOptions = LayoutOptions.Center,
            FontSize = 12,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalOptions = LayoutOptions.Center,
            VerticalTextAlignment = TextAlignment.Center
        };

        KeywordLabel = CreateFilterLabel("KeywordVisible", "Keyword - '", "KeywordText");
        StateCountyLabel = CreateFilterLabel("StateCountyVisible", "State/Country - '", "StateCountyText");
        OrderByLabel = CreateFilterLabel("OrderByVisible", "Order By - '", "OrderByText");
        DiscountsOnlyLabel = CreateFilterLabel("DiscountsOnlyVisible", "50% Discounts Only - '", "DiscountsOnlyText");
        MilesWithinLabel = CreateFilterLabel("MilesWithinVisible", "Miles Within - '", "MilesWithinText");

        var filterValuesLayout = new StackLayout
        {
            Children = { KeywordLabel, StateCountyLabel, OrderByLabel, DiscountsOnlyLabel, MilesWithinLabel }
        };

        var filtersRow = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Margin = new Thickness(0, 0, 0, 0),
            Children = { filtersCaption, filterValuesLayout }
        };

        ClearLabel = new Label
        {
            Margin = new Thickness(20, 3, 20, 0),
            Text = "Clear Search Filters",
            HorizontalTextAlignment = TextAlignment.Center,
            FontSize = mediumLabelSize,
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.Blue
        };
        ClearTapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        ClearTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "ClearSearchFiltersCommand");
        ClearLabel.GestureRecognizers.Add(ClearTapGesture);

        var filtersLayout = new StackLayout
        {
            Children = { filtersRow, ClearLabel }
        };
        filtersLayout.SetBinding(IsVisibleProperty, "ClearFiltersLabelVisible");
        mainGrid.Add(filtersLayout, 0, 6);

        // Results
        DiscountParksListView = new ListView
        {
            BackgroundColor = Colors.Transparent,
            HasUnevenRows = true,
            SeparatorVisibility = SeparatorVisibility.None,
            SelectionMode = ListViewSelectionMode.None
        };
        DiscountParksListView.SetBinding(ListView.ItemsSourceProperty, "ParksCollection");
        mainGrid.Add(DiscountParksListView, 0, 7);

        Content = mainGrid;
    }

    /// <summary>
    /// Returns a new Image on each call because one view cannot sit in two parents, and both picker
    /// layouts need a trailing arrow.
    /// </summary>
    private static Image CreateDropDownIcon(double iconSize)
    {
        return new Image
        {
            Margin = new Thickness(0, 0, 0, 0),
            HeightRequest = 15,
            WidthRequest = 20,
            Source = new FontImageSource
            {
                FontFamily = "FAR",
                Glyph = "\uF078",
                Size = iconSize,
                Color = Colors.Black
            }
        };
    }

    /// <summary>
    /// Both search buttons look the same and differ only in the command path they bind to.
    /// </summary>
    private static Button CreateSearchButton(string commandPath, Color backgroundColor)
    {
        var button = new Button
        {
            Text = "Search",
            FontAttributes = FontAttributes.Bold,
            FontSize = 16,
            TextColor = Colors.White,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            CornerRadius = 5,
            TextTransform = TextTransform.None,
            Margin = new Thickness(0, 0, 0, 0),
            HeightRequest = 40,
            BackgroundColor = backgroundColor
        };
        button.SetBinding(Button.CommandProperty, commandPath);
        return button;
    }

    /// <summary>
    /// Builds a gray filter line from three spans: a fixed caption, the bound value and a closing
    /// quote. For example, "State/Country - '" with a StateCountyText of "Texas" reads
    /// "State/Country - 'Texas' ". The line shows only while visiblePath is true.
    /// </summary>
    private static Label CreateFilterLabel(string visiblePath, string caption, string textPath)
    {
        var label = new Label
        {
            Margin = new Thickness(20, 0, 0, -2),
            HorizontalTextAlignment = TextAlignment.Start,
            TextColor = Colors.Gray
        };
        label.SetBinding(IsVisibleProperty, visiblePath);

        var valueSpan = new Span { FontSize = 12 };
        valueSpan.SetBinding(Span.TextProperty, textPath);

        var formatted = new FormattedString();
        formatted.Spans.Add(new Span { Text = caption, FontSize = 12 });
        formatted.Spans.Add(valueSpan);
        formatted.Spans.Add(new Span { Text = "' ", FontSize = 12 });
        label.FormattedText = formatted;

        return label;
    }
}
