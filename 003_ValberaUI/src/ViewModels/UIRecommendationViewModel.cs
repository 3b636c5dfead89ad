using System.Windows.Input;

namespace Valbera.UI.ViewModels
{
    /// <summary>
    /// A recommended command for the files; OnSelectSkill receives Command (or the drop's
    /// DragEventArgs in the drop zone).
    /// </summary>
    public class UIRecommendationViewModel
    {
        public string Command { get; set; }
        public string Text { get; set; }
        public ICommand OnSelectSkill { get; set; }
    }
}
