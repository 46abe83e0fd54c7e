/*
 * Holds one survey question for an activity type and sub-type; it starts selected, and changing
 * IsSelected also announces IsNotSelected so bindings to either stay in step.
 */
using MvvmHelpers;

namespace DravaRo.Client.Models
{
    public class SalesEventSurveyQuestion : ObservableObject
    {
        public SalesEventSurveyQuestion()
        {
            this.IsSelected = true;
        }

        public int ActivityTypeId { get; set; }
        public int ActivitySubTypeId { get; set; }
        public string Question { get; set; }
        public string Comments { get; set; }
        public string Category { get; set; }
        private bool isSelected;
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }

            set
            {
                SetProperty(ref isSelected, value);
                // This is raised even when SetProperty found the value unchanged, because its
                // result is ignored.
                OnPropertyChanged("IsNotSelected");
            }
        }
        public bool IsNotSelected
        {
            get
            {
                return !this.IsSelected;
            }
        }
    }
}
