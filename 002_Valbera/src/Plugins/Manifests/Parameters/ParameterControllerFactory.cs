/*
 * Chooses the controller class for a manifest parameter by its runtime type. Each check compares
 * the exact type, so an object whose type derives from one of the listed parameter classes matches
 * none of them and reaches the exception at the end. The fifteen checks are independent, and their
 * order does not change the result, since a type equals at most one of them.
 */
using System;
using Valbera.Core.Plugins.Manifests.Parameters;
using Valbera.Core.Plugins.Manifests.Parameters.Alignment;
using Valbera.Core.Plugins.Manifests.Parameters.Check;
using Valbera.Core.Plugins.Manifests.Parameters.Color;
using Valbera.Core.Plugins.Manifests.Parameters.DateTime;
using Valbera.Core.Plugins.Manifests.Parameters.File;
using Valbera.Core.Plugins.Manifests.Parameters.Font;
using Valbera.Core.Plugins.Manifests.Parameters.Hidden;
using Valbera.Core.Plugins.Manifests.Parameters.ImageCrop;
using Valbera.Core.Plugins.Manifests.Parameters.ImageResize;
using Valbera.Core.Plugins.Manifests.Parameters.NotImplemented;
using Valbera.Core.Plugins.Manifests.Parameters.Number;
using Valbera.Core.Plugins.Manifests.Parameters.Options;
using Valbera.Core.Plugins.Manifests.Parameters.Select;
using Valbera.Core.Plugins.Manifests.Parameters.Slider;
using Valbera.Core.Plugins.Manifests.Parameters.Text;
using Valbera.Plugins.Manifests.Parameters.Alignment;
using Valbera.Plugins.Manifests.Parameters.Check;
using Valbera.Plugins.Manifests.Parameters.Color;
using Valbera.Plugins.Manifests.Parameters.DateTime;
using Valbera.Plugins.Manifests.Parameters.File;
using Valbera.Plugins.Manifests.Parameters.Font;
using Valbera.Plugins.Manifests.Parameters.Hidden;
using Valbera.Plugins.Manifests.Parameters.ImageCrop;
using Valbera.Plugins.Manifests.Parameters.ImageResize;
using Valbera.Plugins.Manifests.Parameters.NotImplemented;
using Valbera.Plugins.Manifests.Parameters.Number;
using Valbera.Plugins.Manifests.Parameters.Options;
using Valbera.Plugins.Manifests.Parameters.Select;
using Valbera.Plugins.Manifests.Parameters.Slider;
using Valbera.Plugins.Manifests.Parameters.Text;

namespace Valbera.Plugins.Manifests.Parameters
{
	class ParameterControllerFactory : IParameterControllerFactory
	{
		/// <summary>
		/// Returns a new controller on every call, wrapping the same parameter object it was given.
		/// A null parameter throws NullReferenceException at the first GetType call rather than the
		/// ArgumentException below.
		/// </summary>
		public IParameterController Create(IParameter parameter)
		{
			// The cast cannot fail here, because the type was just matched exactly.
			if (parameter.GetType() == typeof(TextParameter))
				return new TextParameterController((TextParameter)parameter);

			if (parameter.GetType() == typeof(CheckParameter))
				return new CheckParameterController((CheckParameter)parameter);

			if (parameter.GetType() == typeof(NumberParameter))
				return new NumberParameterController((NumberParameter)parameter);

			if (parameter.GetType() == typeof(SelectParameter))
				return new SelectParameterController((SelectParameter)parameter);

			// Select and Options get separate controllers; the Select one also raises ValueChanged
			// each time its model is filled from the parameter.
			if (parameter.GetType() == typeof(OptionsParameter))
				return new OptionsParameterController((OptionsParameter)parameter);

			if (parameter.GetType() == typeof(FontParameter))
				return new FontParameterController((FontParameter)parameter);

			if (parameter.GetType() == typeof(DateTimeParameter))
				return new DateTimeParameterController((DateTimeParameter)parameter);

			// A NotImplementedParameter still gets a controller, one whose model edits are
			// ignored.
			if (parameter.GetType() == typeof(NotImplementedParameter))
				return new NotImplementedParameterController((NotImplementedParameter)parameter);

			if (parameter.GetType() == typeof(SliderParameter))
				return new SliderParameterController((SliderParameter)parameter);

			if (parameter.GetType() == typeof(AlignmentParameter))
				return new AlignmentParameterController((AlignmentParameter)parameter);

			if (parameter.GetType() == typeof(ImageResizeParameter))
				return new ImageResizeParameterController((ImageResizeParameter)parameter);

			if (parameter.GetType() == typeof(ImageCropParameter))
				return new ImageCropParameterController((ImageCropParameter)parameter);

			if (parameter.GetType() == typeof(FileParameter))
				return new FileParameterController((FileParameter)parameter);

			if (parameter.GetType() == typeof(ColorParameter))
				return new ColorParameterController((ColorParameter)parameter);

			if (parameter.GetType() == typeof(HiddenParameter))
				return new HiddenParameterController((HiddenParameter)parameter);
			
			// Reached for any other parameter type, and the message names that type. A new
			// parameter kind needs a check above, together with its controller class.
			throw new ArgumentException($"Unsupported parameter type {parameter.GetType()}", nameof(parameter));
		}
	}
}
