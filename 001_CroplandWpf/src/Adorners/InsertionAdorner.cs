using System.Windows;
using System.Windows.Documents;

namespace CroplandWpf.Adorners
{
    /// <summary>
    /// Adds itself to the adorner layer of the adorned element until Detach.
    /// </summary>
    public class InsertionAdorner : Adorner
    {
        private readonly AdornerLayer _adornerLayer;

        public InsertionAdorner(UIElement adornedElement) : base(adornedElement)
        {
            IsHitTestVisible = false;
            _adornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);
            _adornerLayer?.Add(this);
        }

        public void Detach()
        {
            _adornerLayer?.Remove(this);
        }
    }
}
