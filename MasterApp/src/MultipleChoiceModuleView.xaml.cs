using System;
using System.Collections;
using System.Collections.Generic;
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
            try
            {
				// A missing result file gives an empty ResultModel, so every option starts
				// deselected.
				ResultModel rm = fh.loadResultFromFile(model.sid);
				if (rm == null) {
					rm = new ResultModel ();
				}
				ResultElementModel rem = fh.getResultModelWithMID (model.id, rm.result);

				string[] valuesSet = null;
				if (rem != null && rem.value_text != null) {
					valuesSet = rem.value_text.Split('|');
				}

				int i = 0;
				foreach (ElementsModel e in model.elements) {
					i++;
				}
				// One [element id, selected flag] pair per option, in the same order as
				// model.elements; the tap handler indexes this array by position.
				int[][] intValuesMC = new int[i][];

				int g = 0;
				foreach(ElementsModel em in model.elements) {
					try {
						bool contains = false;
						// Stored answers are the label texts, with '|' replaced by ':', so they are
						// matched on the option text in that form.
						if (valuesSet != null && Array.IndexOf (valuesSet, em.text.Replace('|',':')) > -1) {
							contains = true;
						}

						Label l = new Label ();
						// '|' separates the stored answers, so it is replaced here; taps later
						// compare against this changed text.
						string value = em.text.Replace('|',':');
						l.Text = value;
	                    l.HorizontalOptions = LayoutOptions.FillAndExpand;
						l.TextColor = Color.White;
						l.HeightRequest = 50.0;
						l.VerticalTextAlignment = TextAlignment.Center;
						l.Margin = new Thickness(0);

						StackLayout nsl = new StackLayout ();
						nsl.Padding = new Thickness (2);
						nsl.Children.Add(l);
						nsl.BackgroundColor = Constants.colorDeselected;

						if(contains) {
							nsl.BackgroundColor = Constants.colorSelected;
							intValuesMC [g] = new int[]{ em.id,1};
						} else {
							nsl.BackgroundColor = Constants.colorDeselected;
							intValuesMC [g] = new int[]{ em.id,0};						
						}

						TapGestureRecognizer tgr = new TapGestureRecognizer ();
						// The file is reloaded on every tap, so the toggle works against the saved
						// state rather than the state captured when the view was built.
						tgr.Tapped += (object s, EventArgs e) => {
							StackLayout nnsl = (StackLayout) s;
							if(nnsl.BackgroundColor == Constants.colorSelected) {
								nnsl.BackgroundColor = Constants.colorDeselected;
							} else {
								nnsl.BackgroundColor = Constants.colorSelected;
							}

							// The enumerator ends on the last child, which is the single option
							// label added below.
							IEnumerator enumerator = ((IEnumerable<View>)nnsl.Children).GetEnumerator();
							Label ll = new Label();
							while (enumerator.MoveNext())
							{
								ll = (Label)enumerator.Current;                                                
							}

							bool isNew = false;

							rm = fh.loadResultFromFile(model.sid);
							if (rm == null) {
								rm = new ResultModel { sid = model.sid };
							}
							rem = fh.getResultModelWithMID (model.id, rm.result);
							if (rem == null) {
								isNew = true;
								rem = new ResultElementModel ();
							}

							valuesSet = null;
							string[] valuesSetEid = null;
							// A cleared selection is stored as "", which holds no answer.
							if (rem != null && !String.IsNullOrEmpty(rem.value)) {
								valuesSetEid = rem.value.Split('|');
							}
							if (rem != null && !String.IsNullOrEmpty(rem.value_text)) {
								valuesSet = rem.value_text.Split('|');
							}

							bool setIsChanged = false;
							if (valuesSet != null && valuesSetEid != null) {
								if (Array.IndexOf (valuesSet, ll.Text) > -1) {
									//Remove element
									string[] newValuesSet = new string[valuesSet.Length - 1];
									string[] newValuesSetEid = new string[valuesSet.Length - 1];
									int j = 0; //position new array
									int k = 0; //position old array
									foreach (string s1 in valuesSet) {
										if (s1 != ll.Text) {
											newValuesSet [j] = s1;
											// value can hold fewer entries than value_text; a
											// missing id is written as "0". Example: texts "A|B|C"
											// with ids "4|5", removing "A" gives texts "B|C" and
											// ids "5|0".
											newValuesSetEid[j] = k < valuesSetEid.Length ? valuesSetEid [k] : "0";
											j++;
										}
										k++;
									}
									valuesSet = newValuesSet;
									valuesSetEid = newValuesSetEid;
									setIsChanged = false;
								} else {
									//Add element
									string[] newValuesSet = new string[valuesSet.Length + 1];
									string[] newValuesSetEid = new string[valuesSet.Length + 1];
									int j = 0;
									foreach (string s1 in valuesSet) {
										newValuesSet [j] = s1;
										// Assumes value has at least as many entries as
										// value_text, or this throws inside the tap handler.
										newValuesSetEid [j] = valuesSetEid [j];
										j++;
									}
									newValuesSet [j] = ll.Text;
									valuesSet = newValuesSet;

									int foundId = -1;
									foreach (ElementsModel em1 in model.elements) {
										if (em1.text.Replace('|', ':') == ll.Text) {
											foundId = em1.id;
										}
									}
									newValuesSetEid [j] = foundId.ToString();

									valuesSetEid = newValuesSetEid;

									setIsChanged = true;
								}
							} else {
								valuesSet = new string[] {ll.Text};
								valuesSetEid = new string[] {model.elements.Find(em1 => em1.text.Replace('|', ':') == ll.Text).id.ToString()};
								setIsChanged = true;
							}

							rem.value_text = String.Join ("|", valuesSet);
							rem.value = String.Join ("|", valuesSetEid);
							rem.mid = model.id;

							//Select right position
							IEnumerator enumerator3 = model.elements.GetEnumerator();
							// If no option text matches, g3 ends equal to the element count and
							// the next line throws.
							int g3 = 0;
							while (enumerator3.MoveNext())
							{
								if (((ElementsModel)enumerator3.Current).text.Replace('|',':') == ll.Text) {
									break;
								}
								g3++;
							}
							// Only the tapped option's flag changes; the other flags keep the
							// state from when the view was built.
							intValuesMC [g3][1] = 0;
							if (setIsChanged || isNew) {
								intValuesMC [g3] [1] = 1;
							}
							rem.valuesMC = intValuesMC;

							if (isNew) {
								rm.result.Add (rem);
							}

							fh.saveResultToFile (rm, model.sid);

							MessagingCenter.Send<object, string> (this, "CheckPagesCompleted", "");
						};
						nsl.GestureRecognizers.Add (tgr);

						elementsList.Children.Add (nsl);

						//Add line
						elementsList.Children.Add (new HRTable (1, Color.White));
					} catch(Exception e) {
						System.Diagnostics.Debug.WriteLine (e.Message);
					}
					g++;
                }
            }
            catch (Exception e)
            {

            }

        }
        public ObservableCollection<ElementsModel> Items { get; set; }
        public bool isCompleted()
        {
            ResultModel rm = fh.loadResultFromFile(model.sid);
            ResultElementModel rem = fh.getResultModelWithMID(model.id, rm.result);

            if (rem != null)
            {
                // Value may list several ids separated by '|'. For example, "3|7" counts 2 and
                // "" counts 0, because its single empty piece does not parse.
                var answerNos = rem.value.Split('|');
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
                // value "3|7", the answer is complete.
                if((countSel >= model.selectMin || model.selectMin == -1) && (countSel <= model.selectMax || model.selectMax == -1) && (countSel != 0 || model.selectAtLeastMinimum == 0))
                {
                    return true;
                }
            }
            return false;
        }
    }


}
