/*
 * Keeps an image crop parameter and its view model in step. The source file and the four crop
 * values are copied into the model on first use or sync, and each is copied back and announced as
 * a value change when the model reports it changed.
 */
using Valbera.Core.Plugins.Manifests.Parameters.ImageCrop;
using Valbera.UI.Parameters.ImageCrop;

namespace Valbera.Plugins.Manifests.Parameters.ImageCrop
{
	public class ImageCropParameterController : ParameterController<ImageCropParameter, UIImageCropParameterViewModel>
	{
		public ImageCropParameterController(ImageCropParameter parameter) : base(parameter)
		{
		}

		protected override UIImageCropParameterViewModel CreateModel()
		{
			return new UIImageCropParameterViewModel();
		}

		protected override void SetModelFromParameter()
		{
			base.SetModelFromParameter();

			Model.SourceFileInfo = Parameter.SourceFileInfo;
			Model.CropX = Parameter.CropX;
			Model.CropY = Parameter.CropY;
			Model.CropWidth = Parameter.CropWidth;
			Model.CropHeight = Parameter.CropHeight;
			// Always set to true here, and never copied back into the parameter.
			Model.IsFullSized = true;
		}

		/// <summary>
		/// The checks are separate, so one notification copies back only the matching field and
		/// raises one event carrying that field's new value.
		/// </summary>
		protected override void OnModelPropertyChanged(string property)
		{
			if (property == nameof(Model.SourceFileInfo))
			{
				Parameter.SourceFileInfo = Model.SourceFileInfo;
				OnValueChanged(Parameter.SourceFileInfo);
			}

			if (property == nameof(Model.CropX))
			{
				Parameter.CropX = Model.CropX;
				OnValueChanged(Parameter.CropX);
			}

			if (property == nameof(Model.CropY))
			{
				Parameter.CropY = Model.CropY;
				OnValueChanged(Parameter.CropY);
			}

			if (property == nameof(Model.CropWidth))
			{
				Parameter.CropWidth = Model.CropWidth;
				OnValueChanged(Parameter.CropWidth);
			}

			if (property == nameof(Model.CropHeight))
			{
				Parameter.CropHeight = Model.CropHeight;
				OnValueChanged(Parameter.CropHeight);
			}
		}
	}
}
