/*
 * Carries a survey section's index and a timing amount paired with an integer unit code.
 */
namespace MasterApp.@static.Models
{
    public class SurveySectionExtra
    {
        public int timing_amount { get; set; }

        public int timing_unit { get; set; }

        public int index { get; set; }
    }
}
