using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MasterApp
{
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MultipleChoiceModuleView : ContentView
    {
        public ModuleModel model;
        FileHelpers fh;
        public bool uiCreated;
        public MultipleChoiceModuleView(ModuleModel m, bool createUI = true)
        {
            uiCreated = createUI;
            InitializeComponent();
            fh = new FileHelpers();
            model = m;
            Items = new ObservableCollection<ElementsModel>();
            // The title is hidden by collapsing its height to 0, not by IsVisible. It is hidden
            // when the title is empty or showTitle is 0.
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
            var ps = this;
            var rm = fh.loadResultFromFile(model.sid);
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
                    var Label = new Label() { Text = e.text, HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = Color.White, HeightRequest = 50, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness() };
                    var stack = new StackLayout() { Padding = new Thickness(2)};
                    if (isSelected)
                    {
                        stack.BackgroundColor = Constants.colorSelected;
                    }
                    else
                    {
                        stack.BackgroundColor = Constants.colorDeselected;
                    }
                    stack.Children.Add(Label);
                    var stackTGR = new TapGestureRecognizer();
                    stackTGR.Tapped += (s, arg) => {
                        // The background colour is the only record of whether this row is
                        // selected. It is read before it is flipped so the stored answer can
                        // follow the state from before the tap.
                        var selected = ((StackLayout)s).BackgroundColor == Constants.colorSelected ? true : false;
                        var childs = ((StackLayout)s).Children;
                        if (selected)
                        {
                           ((StackLayout)s).BackgroundColor = Constants.colorDeselected;
                        }
                        else
                        {
                           ((StackLayout)s).BackgroundColor = Constants.colorSelected;
                        }
                        Label lbl = new Label();
                        // The row holds only the answer Label. The cast in foreach relies on that,
                        // and the last child ends up as the tapped text.
                        foreach (Label l in childs)
                        {
                            lbl = l;
                        }
                        var isNew = false;
                        // The result is reloaded on every tap so that changes saved since the view
                        // was built are not overwritten by a stale copy.
                        rm = ps.fh.loadResultFromFile(ps.model.sid);
                        rem = ps.fh.getResultModelWithMID(ps.model.id, rm.result);
                        if (rem == null)
                        {
                            isNew = true;
                            rem = new ResultElementModel();
                        }
                        rem.value_text = lbl.Text;
                        // Answers are matched by text. If two elements share a text, the later id
                        // wins. If none match, value keeps its previous content.
                        foreach (ElementsModel el in ps.model.elements)
                        {
                            if (el.text == lbl.Text)
                            {
                                rem.value = el.id.ToString() != null ? el.id.ToString() : "";
                            }
                        }
                        // Tapping a row that was already selected clears both fields. The entry
                        // stays in the result with empty strings.
                        if (selected)
                        {
                           rem.value_text = "";
                           rem.value = "";
                        }
                        rem.mid = ps.model.id;
                        // An existing entry lives inside rm and was changed in place. Only a new
                        // entry has to be added before saving.
                        if (isNew)
                        {
                            rm.result.Add(rem);
                        }
                        ps.fh.saveResultToFile(rm,ps.model.sid);
                        // Listeners re-check completion after every change, including a clear.
                        MessagingCenter.Send<Object,string>(ps,"CheckPagesCompleted", "");
                    };
                    stack.GestureRecognizers.Add(stackTGR);
                    elementsList.Children.Add(stack);
                    // A divider follows each answer, so elementsList holds rows and dividers
                    // alternately.
                    elementsList.Children.Add(new HRTable(1, Color.White, 0));
                }
                catch (Exception ex)
                {
                }
            }
        }
        public ObservableCollection<ElementsModel> Items { get; set; }
        public bool isCompleted()
        {
            ResultModel rm = fh.loadResultFromFile(model.sid);
            ResultElementModel rem = fh.getResultModelWithMID(model.id, rm.result);

            if (rem != null)
            {
                // Value may list several ids separated by commas. For example, "3,7" counts 2 and
                // "" counts 0, because its single empty piece does not parse.
                var answerNos = rem.value.Split(',');
                var countSel = 0;
                foreach(var no in answerNos)
                {
                    if (int.TryParse(no, out var result))
                    {
                        countSel++;
                    }
                }
                if(model.elements == null)
                {
                    return false;
                }
                // A selectMin or selectMax of -1 turns that bound off. Zero selections pass only
                // when selectAtLeastMinimum is 0. For example, with selectMin 1, selectMax -1 and
                // value "3,7", the answer is complete.
                if((countSel >= model.selectMin || model.selectMin == -1) && (countSel <= model.selectMax || model.selectMax == -1) && (countSel != 0 || model.selectAtLeastMinimum == 0))
                {
                    return true;
                }
            }
            return false;
        }
    }


}
