/*
 * Loads the commercial member directory from the server and turns each JSON record into a
 * CommercialMember with heading art, image paths, discounts and category IDs. It then exposes a
 * sorted, filtered ObservableCollection and a set of visible/text flags that together show which
 * filters are active. GetCommercialMembers fills CommercialMemberList and, on the first load only,
 * Categories. NoSearchFilters resets every flag and shows all members by priority, then name.
 * SortTheMembers takes a seven-field pipe-separated filter string, narrows the list in a fixed
 * chain, orders it, and calls SetFilteredByLabel so that each non-default field is shown. Property
 * changes are raised through a weak event manager.
 */
using AsyncAwaitBestPractices.MVVM;
using IxbeVan.Helpers;
using IxbeVan.Models;
using IxbeVan.Views.Directories;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows.Input;

namespace IxbeVan.ViewModels.Directories
{
    internal class CommercialViewModel : INotifyPropertyChanged
    {
        #region --FIelds and Confirmed UI VAlues Getter Setter
        /// <summary>
        /// Full, unfiltered set of members built by GetCommercialMembers; every filter and reset
        /// starts from it. Its setter raises no change notification.
        /// </summary>
        List<CommercialMember> commercialMemberList;
        public List<CommercialMember> CommercialMemberList
        {
            get { return commercialMemberList; }
            set { commercialMemberList = value; }
        }
        ObservableCollection<CommercialMember> sortedCommercialMembers;
        /// <summary>
        /// Collection the view binds to. It is replaced with a new instance on every reset or
        /// search instead of being edited in place, and the setter raises the change so the view
        /// rebinds.
        /// </summary>
        public ObservableCollection<CommercialMember> SortedCommercialMembers
        {
            get { return sortedCommercialMembers; }
            set { sortedCommercialMembers = value; OnPropertyChanged("SortedCommercialMembers"); }
        }
        Dictionary<string, string> categories;
        /// <summary>
        /// Maps category ID (key) to category name (value), built from "id|name" strings.
        /// SortTheMembers finds an ID by its name, and members are matched on their CategoryIDs.
        /// </summary>
        public Dictionary<string, string> Categories
        {
            get { return categories; }
            set { categories = value; }
        }
        bool paragraphVisible;
        /// <summary>
        /// Each Visible/Text pair below drives one part of the "filtered by" display.
        /// NoSearchFilters and Init reset all of them to hidden and empty, and SetFilteredByLabel
        /// only turns them on.
        /// </summary>
        public bool ParagraphVisible
        {
            get { return paragraphVisible; }
            set { paragraphVisible = value; OnPropertyChanged("ParagraphVisible"); }
        }

        bool resultsLabelVisible;
        public bool ResultsLabelVisible
        {
            get { return resultsLabelVisible; }
            set { resultsLabelVisible = value; OnPropertyChanged("ResultsLabelVisible"); }
        }
        bool clearFiltersLabelVisible;
        public bool ClearFiltersLabelVisible
        {
            get { return clearFiltersLabelVisible; }
            set { clearFiltersLabelVisible = value; OnPropertyChanged("ClearFiltersLabelVisible"); }
        }
        bool keywordVisible;
        public bool KeywordVisible
        {
            get { return keywordVisible; }
            set { keywordVisible = value; OnPropertyChanged("KeywordVisible"); }
        }
        bool categoryVisible;
        public bool CategoryVisible
        {
            get { return categoryVisible; }
            set { categoryVisible = value; OnPropertyChanged("CategoryVisible"); }
        }
        bool stateCountyVisible;
        public bool StateCountyVisible
        {
            get { return stateCountyVisible; }
            set { stateCountyVisible = value; OnPropertyChanged("StateCountyVisible"); }
        }
        bool orderByVisible;
        public bool OrderByVisible
        {
            get { return orderByVisible; }
            set { orderByVisible = value; OnPropertyChanged("OrderByVisible"); }
        }
        bool discountsOnlyVisible;
        public bool DiscountsOnlyVisible
        {
            get { return discountsOnlyVisible; }
            set { discountsOnlyVisible = value; OnPropertyChanged("DiscountsOnlyVisible"); }
        }
        bool partnersOnlyVisible;
        public bool PartnersOnlyVisible
        {
            get { return partnersOnlyVisible; }
            set { partnersOnlyVisible = value; OnPropertyChanged("PartnersOnlyVisible"); }
        }
        bool programOnlyVisible;
        public bool ProgramOnlyVisible
        {
            get { return programOnlyVisible; }
            set { programOnlyVisible = value; OnPropertyChanged("ProgramOnlyVisible"); }
        }
        string keywordText;
        public string KeywordText
        {
            get { return keywordText; }
            set { keywordText = value; OnPropertyChanged("KeywordText"); }
        }
        string categoryText;
        public string CategoryText
        {
            get { return categoryText; }
            set { categoryText = value; OnPropertyChanged("CategoryText"); }
        }
        string stateCountyText;
        public string StateCountyText
        {
            get { return stateCountyText; }
            set { stateCountyText = value; OnPropertyChanged("StateCountyText"); }
        }
        string orderByText;
        public string OrderByText
        {
            get { return orderByText; }
            set { orderByText = value; OnPropertyChanged("OrderByText"); }
        }
        string discountsOnlyText;
        public string DiscountsOnlyText
        {
            get { return discountsOnlyText; }
            set { discountsOnlyText = value; OnPropertyChanged("DiscountsOnlyText"); }
        }
        string partnersOnlyText;
        public string PartnersOnlyText
        {
            get { return partnersOnlyText; }
            set { partnersOnlyText = value; OnPropertyChanged("PartnersOnlyText"); }
        }
        string programOnlyText;
        public string ProgramOnlyText
        {
            get { return programOnlyText; }
            set { programOnlyText = value; OnPropertyChanged("ProgramOnlyText"); }
        }        
        string filterParameters;
        /// <summary>
        /// Filter string last passed to SortTheMembers. ShowSearchModal hands it to
        /// SearchCommercialPage, and NoSearchFilters clears it to an empty string.
        /// </summary>
        public string FilterParameters
        {
            get { return filterParameters; }
            set { filterParameters = value; }
        }
        #endregion

        public INavigation Navigation { get; set; }
        public ICommand SearchDirectoryCommand { get; set; }
        public ICommand SeeCommercialDetailCommand { get; set; }
        public ICommand ClearSearchFiltersCommand { get; set; }

        /// <summary>
        /// Subscribers are held through the MAUI WeakEventManager, so a bound view does not keep
        /// itself alive just by listening. The event is implemented explicitly, so it can only be
        /// reached through INotifyPropertyChanged.
        /// </summary>
        private readonly Microsoft.Maui.WeakEventManager weakEventManager = new Microsoft.Maui.WeakEventManager();
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { weakEventManager.AddEventHandler(value, "PropertyChanged"); }
            remove { weakEventManager.RemoveEventHandler(value, "PropertyChanged"); }
        }
        /// <summary>
        /// Raises PropertyChanged with this view model as sender. Every setter that notifies passes
        /// its own property name as a literal string.
        /// </summary>
        void OnPropertyChanged(string propertyName)
        {
            weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(propertyName), "PropertyChanged");
        }

        public CommercialViewModel(INavigation navigation)
        {
            Navigation = navigation;
            this.SearchDirectoryCommand = new AsyncCommand(ShowSearchModal);
            this.ClearSearchFiltersCommand = new Command(NoSearchFilters);
            // The command parameter is cast with "as", so a parameter that is not a
            // CommercialMember reaches ShowCommercialDetail as null.
            this.SeeCommercialDetailCommand = new Command(async e =>
            {
                CommercialMember member = e as CommercialMember;
                await ShowCommercialDetail(member);
            });
            // Init runs last so the commands and Navigation exist before the state is reset. Init
            // does not set SortedCommercialMembers, which stays null until GetCommercialMembers or
            // NoSearchFilters runs.
            Init();
        }

        #region --Generic Methods
        /// <summary>
        /// Creates empty member and category containers and applies the same flag and text reset as
        /// NoSearchFilters. Running it again discards loaded members and categories, which lets the
        /// next GetCommercialMembers call rebuild Categories.
        /// </summary>
        public void Init()
        {
            this.CommercialMemberList = new List<CommercialMember>();
            this.Categories = new Dictionary<string, string>();
            this.ParagraphVisible = true;
            this.ResultsLabelVisible = false;
            this.ClearFiltersLabelVisible = false;
            this.KeywordVisible = false;
            this.CategoryVisible = false;
            this.StateCountyVisible = false;
            this.OrderByVisible = false;
            this.DiscountsOnlyVisible = false;
            this.PartnersOnlyVisible = false;
            this.ProgramOnlyVisible = false;
            this.KeywordText = "";
            this.CategoryText = "";
            this.StateCountyText = "";
            this.OrderByText = "";
            this.DiscountsOnlyText = "";
            this.PartnersOnlyText = "";
            this.ProgramOnlyText = "";
            this.FilterParameters = "";
        }
        /// <summary>
        /// The current FilterParameters is captured into the search page before NoSearchFilters
        /// clears it. The reset also hides the old "filtered by" flags, which SortTheMembers relies
        /// on because SetFilteredByLabel never turns a flag off.
        /// </summary>
        public async Task ShowSearchModal()
        {            
            SearchCommercialPage modalView = new SearchCommercialPage(Categories, FilterParameters);
            NoSearchFilters();
            await Navigation.PushModalAsync(modalView);
        }
        public async Task ShowCommercialDetail(CommercialMember theMember)
        {
            CommercialDetailPage modalView = new CommercialDetailPage(theMember);
            await Navigation.PushModalAsync(modalView);
        }
        /// <summary>
        /// Fetches the directory, parses every member record, and appends the members to
        /// CommercialMemberList. The list is not cleared here, so a second call adds the records
        /// again unless Init has run. After parsing, the method shows the unfiltered view and loads
        /// categories if none are present.
        /// </summary>
        public async Task GetCommercialMembers()
        {
            var apiResponse = new HttpResponseMessage();
            string responseString = "";
            // Base URL for both the heading icons chosen in the switch below and each member's
            // discount and logo image file names.
            string logoImagePath = "https://images.example/MobileApp/CM_Logo_Images/";
            try
            {
                apiResponse = await TalkToServer.GetCommercialMembers();                
                // A non-success status shows the status code in an alert and returns, leaving the
                // member list unchanged. Network exceptions are caught the same way below.
                if (apiResponse.IsSuccessStatusCode)
                {
                    // The body is read synchronously through Result inside the try block.
                    responseString = apiResponse.Content.ReadAsStringAsync().Result.ToString();
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Message", apiResponse.StatusCode.ToString(), "OK");
                    return;
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Message", ex.ToString(), "OK");
                return;
            }

            // The JSON parsing below runs outside the try block, so a missing key or malformed
            // value throws out of this method. The MEMBERS and CATEGORIES nodes are turned back
            // into text and parsed again as arrays.
            var jsonData = JsonSerializer.Deserialize<JsonObject>(responseString);
            string layoutString = jsonData["MEMBERS"].ToString();
            JsonArray layoutArray = (JsonArray)JsonNode.Parse(layoutString);

            foreach (JsonNode jn in layoutArray)
            {
                List<Discounts> discountList = new List<Discounts>();
                // The literal "NONE" marks a member without discounts. Otherwise the field holds
                // an array of objects with percentage text, description and code.
                if (jn["LISTDISCOUNTS"].ToString() != "NONE")
                {
                    foreach (JsonNode jnNested in (JsonArray)JsonNode.Parse(jn["LISTDISCOUNTS"].ToString()))
                    {
                        Discounts currentDiscount = new Discounts
                        {
                            PercentageText = jnNested["PERCENTAGETEXT"].ToString(),
                            DiscountDescription = jnNested["DISCOUNTDESCRIPTION"].ToString(),
                            DiscountCode = jnNested["DISCOUNTCODE"].ToString(),
                        };
                        discountList.Add(currentDiscount);
                    }
                }

                List<string> categoriesInMember = new List<string>();
                // CATEGORYIDS is always parsed as an array; each element's text is kept as an ID
                // string to match against Categories keys.
                foreach (JsonNode jnNested in (JsonArray)JsonNode.Parse(jn["CATEGORYIDS"].ToString()))
                {
                    categoriesInMember.Add(jnNested.ToString());
                }

                string theImage = "";
                string theBorder = "";
                string theBackground = "";
                // Picks the heading icon and colours from HEADINGTEXT. "NONE" and any unrecognised
                // heading both fall to the default, the only case where HeadingLogoShow becomes
                // false.
                switch (jn["HEADINGTEXT"].ToString())
                {
                    case "PROGRAM":
                        theImage = "program.png";
                        theBorder = "#e65136";
                        theBackground = "#ffffff";
                        break;
                    case "Commercial Partner":
                        theImage = "commercialpartner.png";
                        theBorder = "#e65136";
                        theBackground = "#e65136";
                        break;
                    case "Featured Listing":
                        theImage = "featuredlisting.png";
                        theBorder = "#354e5c";
                        theBackground = "#354e5c";
                        break;
                    case "NONE":
                    default:
                        theImage = "noheader.png";
                        theBorder = "#ffffff";
                        theBackground = "#ffffff";
                        break;
                };

                // Convert.ToInt16 throws for CMNUMBER text that is not a whole number between
                // -32768 and 32767. Image fields equal to "NONE" become an empty string, which the
                // discounts-only filter tests. ImagesShow is false only when both DISCOUNTIMAGE
                // and LOGOIMAGE are "NONE".
                CommercialMember addedMember = new CommercialMember
                {
                    CompanyName = jn["COMPANYNAME"].ToString(),
                    CMNumber = Convert.ToInt16(jn["CMNUMBER"].ToString()),
                    MembershipLevel = jn["MEMBERSHIPLEVEL"].ToString(),
                    Priority = jn["PRIORITY"].ToString(),
                    HeadingText = jn["HEADINGTEXT"].ToString(),
                    HeadingLogo = logoImagePath + theImage,
                    HeadingLogoShow = (theImage != "noheader.png"),
                    HeadingBorder = theBorder,
                    HeadingBackground = theBackground,
                    Street1 = jn["STREET1"].ToString(),
                    Street2 = jn["STREET2"].ToString(),
                    City = jn["CITY"].ToString(),
                    State = jn["STATE"].ToString(),
                    Zip = jn["ZIP"].ToString(),
                    Country = jn["COUNTRY"].ToString(),
                    DiscountMinMax = jn["DISCOUNTMINMAX"].ToString(),
                    DiscountImage = jn["DISCOUNTIMAGE"].ToString() == "NONE" ? "" : logoImagePath + jn["DISCOUNTIMAGE"].ToString(),
                    LogoImage = jn["LOGOIMAGE"].ToString() == "NONE" ? "" : logoImagePath + jn["LOGOIMAGE"].ToString(),
                    ImagesShow = (((jn["DISCOUNTIMAGE"].ToString() == "NONE") & (jn["LOGOIMAGE"].ToString() == "NONE")) ? 0 : 1) != 0,
                    RegularPhone = jn["REGULARPHONE"].ToString(),
                    TollFreePhone = jn["TOLLFREEPHONE"].ToString(),
                    Email = jn["EMAIL"].ToString(),
                    Website = jn["WEBSITE"].ToString(),
                    CompanyDescription = jn["COMPANYDESCRIPTION"].ToString(),
                    DiscountUrl = jn["DISCOUNTURL"].ToString(),
                    ListDiscounts = discountList,
                    CategoryIDs = categoriesInMember
                };

                CommercialMemberList.Add(addedMember);
            }
            // Publishes the freshly loaded members in default order with all filter labels
            // cleared.
            NoSearchFilters();

            JsonArray sortedArray = (JsonArray)JsonNode.Parse(jsonData["CATEGORIES"].ToString());
            // Categories are added only when the dictionary is empty, because GetCategories uses
            // Dictionary.Add and would throw on keys already present.
            if (Categories.Count == 0)
            {                    
                GetCategories(sortedArray);
            }
        }
        /// <summary>
        /// Restores the initial display: the intro paragraph is shown and every filter label is
        /// hidden and blank. Members are ordered by Priority descending, then CompanyName. Priority
        /// is a string, so with "5", "4" and "1" the "5" members come first, each group sorted
        /// alphabetically.
        /// </summary>
        public void NoSearchFilters()
        {
            this.ParagraphVisible = true;
            this.ResultsLabelVisible = false;
            this.ClearFiltersLabelVisible = false;
            this.KeywordVisible = false;
            this.CategoryVisible = false;
            this.StateCountyVisible = false;
            this.OrderByVisible = false;
            this.DiscountsOnlyVisible = false;
            this.PartnersOnlyVisible = false;
            this.ProgramOnlyVisible = false;
            this.KeywordText = "";
            this.CategoryText = "";
            this.StateCountyText = "";
            this.OrderByText = "";
            this.DiscountsOnlyText = "";
            this.PartnersOnlyText = "";
            this.ProgramOnlyText = "";
            this.FilterParameters = "";
            this.SortedCommercialMembers = new ObservableCollection<CommercialMember>(CommercialMemberList.OrderByDescending(x => x.Priority).ThenBy(x => x.CompanyName));
        }
        /// <summary>
        /// Each element is split on '|' into ID and name. An element without '|' throws
        /// IndexOutOfRangeException, and a repeated ID throws from Dictionary.Add.
        /// </summary>
        public void GetCategories(JsonArray CategoriesJArray)
        {
            foreach (JsonNode jn in CategoriesJArray)
            {
                string[] builtString = jn.ToString().Split('|');
                Categories.Add(builtString[0], builtString[1]);
            }
        }
        #endregion
        #region --Sorting Methods
        /// <summary>
        /// The filter string has seven fields: keyword ("NONE" for none), category name ("All"),
        /// state or country ("All"), order ("Name", "CM Number" or "State or Province"), then
        /// "True"/"False" for discounts only, partners only and program only. The string is stored
        /// before any check, so even the default string is kept.
        /// </summary>
        public void SortTheMembers(string filterParams)
        {
            FilterParameters = filterParams;
            string[] filterParamsHolder = filterParams.Split('|');
            // Only this exact default string goes back to the reset view. Any other string, even
            // one whose fields all mean "no filter", goes through the filter chain and turns on
            // the results labels.
            if (filterParams == "NONE|All|All|Name|False|False|False")
            {
                NoSearchFilters();
                return;
            }
                
            List<CommercialMember> programList = new List<CommercialMember>();
            List<CommercialMember> partnerList = new List<CommercialMember>();
            List<CommercialMember> discountsList = new List<CommercialMember>();
            List<CommercialMember> stateorcountryList = new List<CommercialMember>();
            List<CommercialMember> categoriesList = new List<CommercialMember>();
            List<CommercialMember> keywordsList = new List<CommercialMember>();
            List<CommercialMember> OrderList = new List<CommercialMember>();

            // Each step narrows the output of the one before, in the order program, partner,
            // discounts, location, category, keyword. For "Acme|All|Ohio|CM
            // Number|True|False|False", all members pass the first two steps. Only those with a
            // discount image and State "Ohio" remain, and then only those with "ACME" in the
            // upper-cased name or description. The result is ordered by priority, then CM number.
            programList = filterParamsHolder[6] == "True" ? CommercialMemberList.Where(x => x.Priority == "5").ToList() : CommercialMemberList;
            partnerList = filterParamsHolder[5] == "True" ? programList.Where(x => x.Priority == "4").ToList() : programList;
            discountsList = filterParamsHolder[4] == "True" ? partnerList.Where(x => x.DiscountImage != "").ToList() : partnerList;
            // "Canada" and "Mexico" are matched against Country. Every other value except "All" is
            // matched against State.
            switch (filterParamsHolder[2])
            {
                case "All":
                    stateorcountryList = discountsList;
                    break;
                case "Canada":
                case "Mexico":
                    stateorcountryList = discountsList.Where(x => x.Country == filterParamsHolder[2]).ToList();
                    break;
                default:
                    stateorcountryList = discountsList.Where(x => x.State == filterParamsHolder[2]).ToList(); 
                    break;
            }

            // Finds the category ID whose name equals the filter field. If no name matches, the
            // default pair has a null Key, no member's CategoryIDs contains it, and the category
            // step returns an empty list.
            string categoryIDFromDict = Categories.Where(x => x.Value == filterParamsHolder[1].ToString()).FirstOrDefault().Key;
            categoriesList = filterParamsHolder[1] != "All" ? stateorcountryList.Where(x => x.CategoryIDs.Contains(categoryIDFromDict)).ToList() : stateorcountryList;
            // Both sides are upper-cased, so the keyword matches name or description regardless of
            // case.
            keywordsList = filterParamsHolder[0] != "NONE" ? categoriesList.Where(x => x.CompanyName.ToUpper().Contains(filterParamsHolder[0].ToUpper()) || x.CompanyDescription.ToUpper().Contains(filterParamsHolder[0].ToUpper())).ToList() : categoriesList;
            // Priority stays the first key in every ordering. CM Number sorts numerically because
            // CMNumber is Int16, while State sorts as text. Unknown order values fall back to
            // name.
            switch (filterParamsHolder[3])
            {
                case "CM Number": OrderList = keywordsList.OrderByDescending(x => x.Priority).ThenBy(x => x.CMNumber).ToList(); break;
                case "State or Province": OrderList = keywordsList.OrderByDescending(x => x.Priority).ThenBy(x => x.State).ToList(); break;
                case "Name":
                default:
                    OrderList = keywordsList.OrderByDescending(x => x.Priority).ThenBy(x => x.CompanyName).ToList(); break;
            }

            // Swaps the intro paragraph for the results and clear-filters labels before the
            // individual filter labels are set.
            this.ParagraphVisible = false;
            this.ResultsLabelVisible = true;
            this.ClearFiltersLabelVisible = true;

            SetFilteredByLabel(filterParamsHolder);

            SortedCommercialMembers = new ObservableCollection<CommercialMember>(OrderList); ;
            return;
        }
        /// <summary>
        /// Shows a label for each field that differs from its default, using the raw field text, so
        /// the flag labels display "True". It never hides a label, so labels from an earlier search
        /// stay visible unless NoSearchFilters has run first.
        /// </summary>
        public void SetFilteredByLabel(string[] filterParamsHolder)
        {
            if (filterParamsHolder[0] != "NONE")
            {
                this.KeywordVisible = true;
                this.KeywordText = filterParamsHolder[0];
            }
            if (filterParamsHolder[1] != "All")
            {
                this.CategoryVisible = true;
                this.CategoryText = filterParamsHolder[1];
            }
            if (filterParamsHolder[2] != "All")
            {
                this.StateCountyVisible = true;
                this.StateCountyText = filterParamsHolder[2];
            }
            if (filterParamsHolder[3] != "Name")
            {
                this.OrderByVisible = true;
                this.OrderByText = filterParamsHolder[3];
            }
            if (filterParamsHolder[4] != "False")
            {
                this.DiscountsOnlyVisible = true;
                this.DiscountsOnlyText = filterParamsHolder[4];
            }
            if (filterParamsHolder[5] != "False")
            {
                this.PartnersOnlyVisible = true;
                this.PartnersOnlyText = filterParamsHolder[5];
            }
            if (filterParamsHolder[6] != "False")
            {
                this.ProgramOnlyVisible = true;
                this.ProgramOnlyText = filterParamsHolder[6];
            }
        }
        #endregion
    }
}
