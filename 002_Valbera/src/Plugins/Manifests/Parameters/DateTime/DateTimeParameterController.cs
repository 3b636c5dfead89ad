/*
 * Links a date-time parameter to its view model by copying Value out of the parameter. Value edits
 * in the model are written back and reported through OnValueChanged.
 */
using Valbera.Core.Plugins.Manifests.Parameters.DateTime;
using Valbera.UI.Parameters.DateTime;

namespace Valbera.Plugins.Manifests.Parameters.DateTime
{
    public class DateTimeParameterController : ParameterController<DateTimeParameter, UIDateTimeParameterViewModel>
    {
        public DateTimeParameterController(DateTimeParameter parameter)
            : base(parameter)
        {
        }

        protected override UIDateTimeParameterViewModel CreateModel()
        {
            return new UIDateTimeParameterViewModel();
        }

        protected override void SetModelFromParameter()
        {
            base.SetModelFromParameter();
            
            this.Model.Value = Parameter.Value;
        }

        protected override void OnModelPropertyChanged(string property)
        {
            // Only the Value property is handled, so other model property changes are ignored and
            // raise no notification.
            if (property == "Value")
            {
                Parameter.Value = this.Model.Value;
                OnValueChanged(Parameter.Value);
            }
        }
    }
}
