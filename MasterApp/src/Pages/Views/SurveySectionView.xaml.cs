/*
 * Lists a survey's sections and highlights the selected one. The constructor runs createSections,
 * which adds one SectionViewElement per section. When any section extra has a nonzero timing
 * amount, a section appears only after its cumulative unlock time, counted from the survey's
 * timing start date, has passed. setBorder then marks the shown section whose SectionID matches.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MasterApp.@static.Models;

namespace MasterApp.Pages.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SurveySectionView : ContentView
    {
        SimpleTableModel[] sections;
        List<SectionViewElement> sectionViews;
        SurveyModel survey;

        public SurveySectionView(Array secs, SurveyModel survey)
		{
			InitializeComponent();

            this.sections = (SimpleTableModel[]) secs;
            this.survey = survey;

            nosurveyLabel.IsVisible = false;

            SetText();
            createSections();
        }

        void SetText() {
            nosurveyLabel.Text = MasterApp.Resources.AppResource.Content_not_offline;
        }

        public void createSections()
        {
            sectionsContent.Children.Clear();

            if (sectionViews != null)
                sectionViews.Clear();
            else
                sectionViews = new List<SectionViewElement>();

            // If even one extra sets a timing amount, timing applies to every section; otherwise
            // all sections are shown at once.
            bool areTimingsUsed = false;
            foreach (SurveySectionExtra ssx in survey.section_extra)
            {
                if (ssx.timing_amount != 0)
                    areTimingsUsed = true;
            }

            DateTime now = DateTime.Now;

            int prevLocks;

            prevLocks = 0;
            for (int i = 0; i < sections.Length; i++)
            {
                if (areTimingsUsed)
                {
                    // Delays, in minutes, add up in index order, and each extra is looked up by
                    // the index i. A section without an extra adds nothing but still waits for the
                    // earlier total. For example, extras of 2×30 for section 0 and 1×60 for
                    // section 1 give unlock times of start+60 and start+120 minutes.
                    SurveySectionExtra t = survey.getSurveySectionExtraWithID(i);
                    if (t != null)
                        prevLocks += t.timing_amount * t.timing_unit;
                    DateTime d = survey.timing_start_date.AddMinutes(prevLocks);
                    if (now > d || !areTimingsUsed)
                    {
                        SectionViewElement el = new SectionViewElement(sections[i]);
                        sectionsContent.Children.Add(el);
                        sectionViews.Add(el);
                    }
                }
                else {
                    SectionViewElement el = new SectionViewElement(sections[i]);
                    sectionsContent.Children.Add(el);
                    sectionViews.Add(el);
                }
            }
        }

        public void setBorder(int section)
        {
            // Covers only the sections that are shown, so a section that is still locked is never
            // highlighted.
            foreach (SectionViewElement el in sectionViews) {
                el.showImageBorder(false);
                if (el.section.SectionID == section) {
                    el.showImageBorder(true);
                }
            }
        }
	}
}
