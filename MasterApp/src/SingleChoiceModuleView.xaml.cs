/*
 * Builds a single-choice question view in which each option becomes a tappable row, and at most
 * one row is shown selected. A tap clears every row's color and then toggles the tapped row. It
 * reloads the sid's result file, writes the chosen option's text and id, or empty strings when the
 * choice is cleared, into this module's entry, saves it, and sends "CheckPagesCompleted".
 * isCompleted counts the module as answered when the stored value parses as an integer.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MasterApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingleChoiceModuleView : ContentView
    {
        public ModuleModel model;
        FileHelpers fh;
        public bool uiCreated;
        public SingleChoiceModuleView(ModuleModel m, bool createUI = true)
        {
            // The flag is only stored; the rows are built either way.
            uiCreated = createUI;
            InitializeComponent();
            fh = new FileHelpers();
            model = m;
            Items = new ObservableCollection<ElementsModel>();
            // An empty title, or a showTitle of 0, collapses the title to zero height.
            if (model.title == "" || model.showTitle == 0)
            {
                moduleTitle.HeightRequest = 0;
            }
            else
            {
                moduleTitle.Text = model.title;
            }
            if (model.text == "")
            {
                moduleText.HeightRequest = 0;
            }
            else
            {
                moduleText.Text = model.text;
            }
            Init();
        }
        void Init()
        {
            ReloadData();
        }
        public async void ReloadData()
        {
            // The stored answer is used only to preselect the row whose text equals value_text
            // exactly.
            var rm = fh.loadResultFromFile(model.sid);
            if (rm == null)
            {
                rm = new ResultModel();
            }
            var rem = fh.getResultModelWithMID(model.id, rm.result);
            string alreadySelected = "";
            if (rem != null && rem.value_text != null)
            {
                alreadySelected = rem.value_text;
            }
            foreach (var e in model.elements)
            {
                try
                {
                    bool isSelected = false;
                    // An empty value_text means nothing was chosen, so no row is preselected.
                    if (alreadySelected != "" && alreadySelected == e.text)
                    {
                        isSelected = true;
                    }
                    var optionLabel = new Label() { Text = e.text, HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = Color.White, HeightRequest = 50, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness() };
                    var stack = new StackLayout() { Padding = new Thickness(2)};
                    if (isSelected)
                    {
                        stack.BackgroundColor = Constants.colorSelected;
                    }
                    else
                    {
                        stack.BackgroundColor = Constants.colorDeselected;
                    }
                    stack.Children.Add(optionLabel);
                    var stackTGR = new TapGestureRecognizer();
                    stackTGR.Tapped += (s, arg) => {
                        // The tapped row's state is read before the loop below paints every row as
                        // deselected.
                        var selected = ((StackLayout)s).BackgroundColor == Constants.colorSelected ? true : false;
                        var childs = ((StackLayout)s).Children;
                        // Only the option rows are StackLayouts; the separator added after each
                        // row fails the exact-type check and keeps its color.
                        foreach(var c in elementsList.Children)
                        {
                            if(c.GetType() == typeof(StackLayout))
                            {
                                ((StackLayout)c).BackgroundColor = Constants.colorDeselected;
                            }
                        }
                        // Tapping the selected row deselects it, which leaves no row selected.
                        if (selected)
                        {
                           ((StackLayout)s).BackgroundColor = Constants.colorDeselected;
                        }
                        else
                        {
                           ((StackLayout)s).BackgroundColor = Constants.colorSelected;
                        }
                        Label lbl = new Label();
                        // The row holds a single label, so lbl ends as that label.
                        foreach (Label l in childs)
                        {
                            lbl = l;
                        }
                        var isNew = false;
                        // The file is reloaded so the tap edits the latest saved state.
                        rm = fh.loadResultFromFile(model.sid);
                        if (rm == null)
                        {
                            rm = new ResultModel { sid = model.sid };
                        }
                        rem = fh.getResultModelWithMID(model.id, rm.result);
                        if(rem == null)
                        {
                            isNew = true;
                            rem = new ResultElementModel();
                        }
                        rem.value_text = lbl.Text;
                        // The id of the last element whose text matches is stored. For example,
                        // tapping the option with id 4 stores value "4". If no text matches, value
                        // keeps whatever it held before.
                        foreach (ElementsModel el in model.elements)
                        {
                            if(el.text == lbl.Text)
                            {
                                rem.value = el.id.ToString() != null ? el.id.ToString() : "";
                            }
                        }
                        // Clearing the selection stores empty strings, and isCompleted reads these
                        // as unanswered.
                        if (selected)
                        {
                           rem.value_text = "";
                           rem.value = "";
                        }
                        rem.mid = model.id;
                        // Only an entry created here is appended to the result list.
                        if (isNew)
                        {
                            rm.result.Add(rem);
                        }
                        fh.saveResultToFile(rm, model.sid);
                        MessagingCenter.Send<Object, string>(this, "CheckPagesCompleted", "");
                    };
                    stack.GestureRecognizers.Add(stackTGR);
                    elementsList.Children.Add(stack);
                    elementsList.Children.Add(new HRTable(1, Color.White, 0) );
                }
                catch (Exception ex)
                {
                }
            }
        }
        public bool isCompleted()
        {
            ResultModel rm = fh.loadResultFromFile(model.sid);
            if (rm == null)
            {
                return false;
            }
            ResultElementModel rem = fh.getResultModelWithMID(model.id, rm.result);

            if (rem != null)
            {
                var answerNo = 0;
                // For example, "4" counts as answered, while "" or any text that does not parse
                // does not.
                if (rem.value != "" && int.TryParse(rem.value, out answerNo))
                {
                    return true;
                }
            }
            return false;
        }
        public ObservableCollection<ElementsModel> Items { get; set; }
    }
}
