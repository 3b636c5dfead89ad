/*
 * Maps an image resize parameter onto its view model. Target size, both resize modes and the
 * source pixel size go to the model, and edits to the first four come back to the parameter, each
 * raising a value change.
 */
using Valbera.Core.Plugins.Manifests.Parameters.ImageResize;
using Valbera.UI.Parameters.ImageResize;

namespace Valbera.Plugins.Manifests.Parameters.ImageResize
{
	public class ImageResizeParameterController : ParameterController<ImageResizeParameter, UIImageResizeParameterViewModel>
	{
		public ImageResizeParameterController(ImageResizeParameter parameter) : base(parameter)
		{
		}

		protected override UIImageResizeParameterViewModel CreateModel()
		{
			return new UIImageResizeParameterViewModel();
		}

		protected override void SetModelFromParameter()
		{
			base.SetModelFromParameter();

			Model.TargetWidth = Parameter.TargetWidth;
			Model.TargetHeight = Parameter.TargetHeight;
			Model.WidthResizeMode = Parameter.WidthResizeMode;
			Model.HeightResizeMode = Parameter.HeightResizeMode;
			// The source pixel size goes to the model only; OnModelPropertyChanged has no case for
			// it, so model changes to it never reach the parameter.
			Model.SourcePixelWidth = Parameter.SourcePixelWidth;
			Model.SourcePixelHeight = Parameter.SourcePixelHeight;
		}

		/// <summary>
		/// The event value is the single field that changed, not the whole resize setting.
		/// </summary>
		protected override void OnModelPropertyChanged(string property)
		{
			if (property == nameof(Model.TargetWidth))
			{
				Parameter.TargetWidth = Model.TargetWidth;
				OnValueChanged(Parameter.TargetWidth);
			}

			if (property == nameof(Model.TargetHeight))
			{
				Parameter.TargetHeight = Model.TargetHeight;
				OnValueChanged(Parameter.TargetHeight);
			}

			if (property == nameof(Model.WidthResizeMode))
			{
				Parameter.WidthResizeMode = Model.WidthResizeMode;
				OnValueChanged(Parameter.WidthResizeMode);
			}

			if (property == nameof(Model.HeightResizeMode))
			{
				Parameter.HeightResizeMode = Model.HeightResizeMode;
				OnValueChanged(Parameter.HeightResizeMode);
			}
		}
	}
}
