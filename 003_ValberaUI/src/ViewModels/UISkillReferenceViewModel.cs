using System.Windows.Input;
using CroplandWpf.MVVM;

namespace Valbera.UI.ViewModels
{
    /// <summary>
    /// A skill offered by command (related skills, the skill list of a category); OnSelectSkill
    /// receives Command. Visible starts true and follows ShowIfExpression.
    /// </summary>
    public class UISkillReferenceViewModel : ViewModelBase
    {
        private bool _visible = true;

        public string Label { get; set; }
        public string Command { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string ShowIfExpression { get; set; }
        public ICommand OnSelectSkill { get; set; }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (value == _visible) return;
                _visible = value;
                OnPropertyChanged();
            }
        }
    }
}
