/*
 * Builds a multiple-choice question view in which each option of the module becomes a tappable
 * row, and the row's background color shows whether that option is chosen. Answers are kept in a
 * ResultModel loaded and saved per sid through FileHelpers, inside a ResultElementModel matched by
 * module id. In that entry, value_text holds the chosen option texts joined by '|', value holds
 * the matching element ids in the same order, and valuesMC holds one [id, flag] pair per option.
 * Every tap reloads the file, edits the entry, saves it and sends "CheckPagesCompleted".
 * isCompleted reads the saved ids back and checks them against the module's selection bounds.
 */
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
        /// <summary>
        /// The model's sid picks the result file, its id picks the entry within it, and its
        /// elements supply the options.
        /// </summary>
        public ModuleModel model;
        FileHelpers fh;
        public bool uiCreated;
        public MultipleChoiceModuleView(ModuleModel m, bool createUI = true)
        {
            // The flag is only stored; the constructor builds the rows whether or not it is set.
            uiCreated = createUI;
            InitializeComponent();
            fh = new FileHelpers();
            model = m;
            Items = new ObservableCollection<ElementsModel>();
            // An empty title, or a showTitle of 0, hides the title by giving it zero height rather
            // than removing it.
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
				// This saved answer is used only to color the rows when they are first built; each
				// tap handler reads the file again.
				ResultModel rm = fh.loadResultFromFile(model.sid);
				if (rm == null) {
					rm = new ResultModel ();
				}
				ResultElementModel rem = fh.getResultModelWithMID (model.id, rm.result);

				string[] valuesSet = null;
				if (rem != null && rem.value_text != null) {
					valuesSet = rem.value_text.Split('|');
				}

				// The count sizes one [id, flag] pair per option. Every tap handler below captures
				// this same array, so a tap updates only its own option's flag and the other
				// positions keep their state.
				int optionCount = 0;
				foreach (ElementsModel e in model.elements) {
					optionCount++;
				}
				int[][] intValuesMC = new int[optionCount][];

				int optionIndex = 0;
				foreach(ElementsModel em in model.elements) {
					try {
						bool contains = false;
						// Stored answers are the label texts, with '|' replaced by ':', so they are
						// matched on the option text in that form.
						if (valuesSet != null && Array.IndexOf (valuesSet, em.text.Replace('|',':')) > -1) {
							contains = true;
						}

						Label l = new Label ();
						// '|' is the separator in value_text, so it cannot appear inside a stored
						// option text.
						string value = em.text.Replace('|',':');
						l.Text = value;
	                    l.HorizontalOptions = LayoutOptions.FillAndExpand;
						l.TextColor = Color.White;
						l.HeightRequest = 50.0;
						l.VerticalTextAlignment = TextAlignment.Center;
						l.Margin = new Thickness(0);

						StackLayout optionRow = new StackLayout ();
						optionRow.Padding = new Thickness (2);
						optionRow.Children.Add(l);
						optionRow.BackgroundColor = Constants.colorDeselected;

						if(contains) {
							optionRow.BackgroundColor = Constants.colorSelected;
							// Each pair holds the element id and 1 for selected or 0 for not.
							intValuesMC [optionIndex] = new int[]{ em.id,1};
						} else {
							optionRow.BackgroundColor = Constants.colorDeselected;
							intValuesMC [optionIndex] = new int[]{ em.id,0};						
						}

						TapGestureRecognizer tgr = new TapGestureRecognizer ();
						// The row's color is flipped first, and the stored answer is then edited
						// to match it.
						tgr.Tapped += (object s, EventArgs e) => {
							StackLayout tappedRow = (StackLayout) s;
							if(tappedRow.BackgroundColor == Constants.colorSelected) {
								tappedRow.BackgroundColor = Constants.colorDeselected;
							} else {
								tappedRow.BackgroundColor = Constants.colorSelected;
							}

							// The row holds a single label, so the last child reached is that
							// label.
							IEnumerator enumerator = tappedRow.Children.GetEnumerator();
							Label tappedLabel = new Label();
							while (enumerator.MoveNext())
							{
								tappedLabel = (Label)enumerator.Current;                                                
							}

							bool isNew = false;

							// Reloading here means each tap edits the latest saved answer and not
							// the state read when the rows were built.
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

							bool optionAdded = false;
							// The answer is edited in place only when both texts and ids exist;
							// otherwise the tapped option becomes the only answer.
							if (valuesSet != null && valuesSetEid != null) {
								if (Array.IndexOf (valuesSet, tappedLabel.Text) > -1) {
									//Remove element
									string[] newValuesSet = new string[valuesSet.Length - 1];
									string[] newValuesSetEid = new string[valuesSet.Length - 1];
									int j = 0; //position new array
									int k = 0; //position old array
									foreach (string s1 in valuesSet) {
										if (s1 != tappedLabel.Text) {
											newValuesSet [j] = s1;
											newValuesSetEid[j] = k < valuesSetEid.Length ? valuesSetEid [k] : "0";
											j++;
										}
										k++;
									}
									valuesSet = newValuesSet;
									valuesSetEid = newValuesSetEid;
									optionAdded = false;
								} else {
									//Add element
									string[] newValuesSet = new string[valuesSet.Length + 1];
									string[] newValuesSetEid = new string[valuesSet.Length + 1];
									int j = 0;
									foreach (string s1 in valuesSet) {
										newValuesSet [j] = s1;
										newValuesSetEid [j] = valuesSetEid [j];
										j++;
									}
									newValuesSet [j] = tappedLabel.Text;
									valuesSet = newValuesSet;

									int foundId = -1;
									// The last element whose converted text matches wins, and -1
									// is stored if none matches.
									foreach (ElementsModel em1 in model.elements) {
										if (em1.text.Replace('|', ':') == tappedLabel.Text) {
											foundId = em1.id;
										}
									}
									newValuesSetEid [j] = foundId.ToString();

									valuesSetEid = newValuesSetEid;

									optionAdded = true;
								}
							} else {
								valuesSet = new string[] {tappedLabel.Text};
								valuesSetEid = new string[] {model.elements.Find(em1 => em1.text.Replace('|', ':') == tappedLabel.Text).id.ToString()};
								optionAdded = true;
							}

							// Both strings are rebuilt in full from the edited arrays.
							rem.value_text = String.Join ("|", valuesSet);
							rem.value = String.Join ("|", valuesSetEid);
							rem.mid = model.id;

							//Select right position
							IEnumerator elementEnumerator = model.elements.GetEnumerator();
							// If no option text matches, tappedIndex ends equal to the element count
							// and the next line throws.
							int tappedIndex = 0;
							while (elementEnumerator.MoveNext())
							{
								if (((ElementsModel)elementEnumerator.Current).text.Replace('|',':') == tappedLabel.Text) {
									break;
								}
								tappedIndex++;
							}
							// The flag is cleared and then set again when the tap added an option
							// or created the entry, which for a new entry is always a selection.
							intValuesMC [tappedIndex][1] = 0;
							if (optionAdded || isNew) {
								intValuesMC [tappedIndex] [1] = 1;
							}
							rem.valuesMC = intValuesMC;

							// An entry that was found in rm.result is not added a second time.
							if (isNew) {
								rm.result.Add (rem);
							}

							fh.saveResultToFile (rm, model.sid);

							MessagingCenter.Send<object, string> (this, "CheckPagesCompleted", "");
						};
						optionRow.GestureRecognizers.Add (tgr);

						elementsList.Children.Add (optionRow);

						//Add line
						elementsList.Children.Add (new HRTable (1, Color.White));
					} catch(Exception e) {
						// A failing option is logged and skipped. optionIndex still advances
						// afterwards, so the positions in intValuesMC stay aligned with
						// model.elements.
						System.Diagnostics.Debug.WriteLine (e.Message);
					}
					optionIndex++;
                }
            }
            catch (Exception e)
            {

            }

        }
        public ObservableCollection<ElementsModel> Items { get; set; }
        public bool isCompleted()
        {
            // Completion is judged from the saved file, not from the row colors.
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
