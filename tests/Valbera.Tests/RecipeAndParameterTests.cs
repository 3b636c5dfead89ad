/*
 * Tests for parameters built from a small XML manifest and for recipes that save those parameters.
 * They cover how Reset takes typed values, CLI strings or defaults from a ParameterModel. They
 * also cover how WriteValues feeds the model back, how ShowIf expressions and Validate respond,
 * and how UI controllers report edits. A saved recipe is read back from disk, and its stored
 * parameter configs are replayed into freshly loaded parameters the way the CLI does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Valbera.Core;
using Valbera.Core.Plugins.Manifests.Parameters;
using Valbera.Core.Plugins.Manifests.Parameters.DateTime;
using Valbera.Core.Plugins.Manifests.Parameters.ImageResize;
using Valbera.Core.Plugins.Manifests.Parameters.Options;
using Valbera.Integration;
using Valbera.Plugins.Manifests.Parameters;
using Valbera.Plugins.Manifests.Parameters.DateTime;
using Valbera.Plugins.Manifests.Parameters.Options;
using Valbera.UI.Parameters.DateTime;
using Valbera.UI.Parameters.Options;
using Xunit;

namespace Valbera.Tests
{
    public class RecipeAndParameterTests
    {
        /// <summary>
        /// Quality has a ShowIf expression with &amp;&amp; and &lt; escaped for XML. It reads as:
        /// visible when TargetType is 'jpg' and Quality is not below 1.
        /// </summary>
        private const string Manifest = @"<Parameters>
  <Select Id='TargetType' Title='Format' Default='png'><Item Id='png' Title='PNG' /><Item Id='jpg' Title='JPEG' /></Select>
  <Number Id='Quality' Title='Quality' Default='80' Minimum='1' Maximum='100' ShowIf=""TargetType == 'jpg' &amp;&amp; !(Quality &lt; 1)"" />
  <Text Id='Caption' Title='Caption' Required='true' />
</Parameters>";

        /// <summary>
        /// Each child element becomes one parameter in document order, so tests index them as 0
        /// TargetType, 1 Quality, 2 Caption.
        /// </summary>
        private static List<IParameter> LoadParameters() => XElement.Parse(Manifest).Elements().Select(AbstractParameter.Create).ToList();

        [Fact]
        public void SavedRecipeReadsBackAndRestoresParameterValuesInTheCli()
        {
            var parameters = LoadParameters();
            // Typed values are given here, e.g. Quality as the double 55.0 rather than a string.
            parameters.ForEach(e => e.Reset(new ParameterModel(new Dictionary<string, object> { ["Quality"] = 55.0, ["TargetType"] = "jpg", ["Caption"] = "Hi" })));
            var recipe = new Recipe
            {
                Version = "1",
                Name = "convert to jpg",
                Sequence = new List<RecipeStep> { new RecipeStep { Command = "convert to jpg", Parameters = parameters.ToDictionary(e => e.Id, e => (object)e.SaveConfig()) } },
                OutputDirectory = "<Directory>",
                OutputPathTemplate = "<FileName>.<Extension>",
                OutputFileNameConflictStrategy = OutputFileNameConflictStrategies.Skip
            };
            var path = Path.Combine(TestEnvironment.NewFolder(), "a.recipe");
            // The recipe is written as XML and loaded back from that file, so the check covers a
            // real round trip.
            File.WriteAllText(path, recipe.SaveAsXml());

            var loaded = Recipe.Load(path);
            Assert.Equal(("1", "convert to jpg", "<Directory>", "<FileName>.<Extension>", OutputFileNameConflictStrategies.Skip),
                (loaded.Version, loaded.Name, loaded.OutputDirectory, loaded.OutputPathTemplate, loaded.OutputFileNameConflictStrategy));
            Assert.Equal("convert to jpg", loaded.Sequence.Single().Command);
            // Each step parameter saved by SaveConfig must come back as an XElement deeply equal
            // to the one written.
            Assert.All(recipe.Sequence[0].Parameters, e => Assert.True(XNode.DeepEquals((XElement)e.Value, (XElement)loaded.Sequence[0].Parameters[e.Key])));

            // The CLI's --recipe puts the step's values in the model for Reset.
            var cli = LoadParameters();
            // The loaded step's config dictionary is used directly as the model, as the CLI's
            // --recipe option does.
            cli.ForEach(e => e.Reset(new ParameterModel(loaded.Sequence[0].Parameters)));
            // 55.0 prints as "55" through the parameter's ToString.
            Assert.Equal(new[] { "jpg", "55", "Hi" }, cli.Select(e => e.ToString()));
        }

        [Fact]
        public void AFileAwareParameterDescribesTheModelsFirstInputFileWhenReset()
        {
            var path = Path.Combine(TestEnvironment.NewFolder(), "a.png");
            // A 6×4 PNG gives distinct width and height, so a swapped pair would fail.
            using (var bitmap = new System.Drawing.Bitmap(6, 4)) bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            var parameter = new ImageResizeParameter { Id = "Size" };
            // File-aware parameters find their input under the "InputFiles" key, and only the
            // first FileInput is described.
            parameter.Reset(new ParameterModel(new Dictionary<string, object> { ["InputFiles"] = new[] { new FileInput(path, "png", null) } }));
            Assert.Equal((6, 4), (parameter.SourcePixelWidth, parameter.SourcePixelHeight));
        }

        [Fact]
        public void ShowIfExpressionFollowsTheModel()
        {
            var parameters = LoadParameters();
            // The upper-case "JPG" still satisfies TargetType == 'jpg' in the ShowIf check.
            var model = new ParameterModel(new Dictionary<string, object> { ["TargetType"] = "JPG" });
            parameters.ForEach(e => e.Reset(model));
            parameters.ForEach(e => e.WriteValues(model));
            Assert.True(new ExpressionEvaluator(model).Eval<bool>(parameters[1].ShowIfExpression));

            // An empty model resets TargetType to its default png; writing that back turns the
            // ShowIf false.
            parameters[0].Reset(new ParameterModel(null));
            parameters[0].WriteValues(model);
            Assert.False(new ExpressionEvaluator(model).Eval<bool>(parameters[1].ShowIfExpression));
            // An unbalanced parenthesis is rejected as a FormatException, not as false.
            Assert.Throws<FormatException>(() => new ExpressionEvaluator(model).Eval<bool>("Quality == (80"));
        }

        [Fact]
        public void ParameterControllersRaiseValueChangedForEditsOnly()
        {
            var date = (DateTimeParameter)AbstractParameter.Create(XElement.Parse("<DateTime Id='When' HelpUrl='help/when.html' />"));
            var options = (OptionsParameter)AbstractParameter.Create(XElement.Parse("<Options Id='Mode' Default='a'><Item Id='a' /><Item Id='b' /></Options>"));
            var controllers = new List<IParameterController> { new DateTimeParameterController(date), new OptionsParameterController(options) };
            var raised = new List<object>();
            // Each controller's ValueChanged records the new value, so the list shows both which
            // edits fired and their order.
            controllers.ForEach(e => e.ValueChanged += (sender, args) => raised.Add(args.Value));

            // A relative help address leaves the link without a Uri; building the view does not fail.
            var dateModel = (UIDateTimeParameterViewModel)controllers[0].Model;
            var optionsModel = (UIOptionsParameterViewModel)controllers[1].Model;
            Assert.Null(dateModel.HelpLink.Url);
            // Building the controllers and their view models raises nothing.
            Assert.Empty(raised);

            dateModel.Value = new DateTime(2024, 5, 1);
            optionsModel.SelectedItem = optionsModel.Items[1];
            Assert.Equal(new object[] { new DateTime(2024, 5, 1), "b" }, raised);
            // Edits through the view models are pushed into the underlying parameters.
            Assert.Equal((new DateTime(2024, 5, 1), "b"), (date.Value, options.Value.Id));
        }

        [Fact]
        public void ResetTakesCliStringsElseDefaultsAndValidateReportsMistakes()
        {
            var parameters = LoadParameters();
            // A CLI string "90" is parsed to the double 90.0, while missing TargetType falls back
            // to its default png.
            var model = new ParameterModel(new Dictionary<string, object> { ["Quality"] = "90" });
            parameters.ForEach(e => e.Reset(model));
            parameters.ForEach(e => e.WriteValues(model));
            Assert.Equal(90.0, model["Quality"]);
            Assert.Equal("png", model["TargetType"]);
            Assert.Equal(new[] { "'Caption' is required." }, parameters.SelectMany(e => e.Validate()).Select(e => e.ErrorText));

            // 101 lies outside Minimum 1 and Maximum 100, so Validate reports the range.
            parameters[1].Reset(new ParameterModel(new Dictionary<string, object> { ["Quality"] = "101" }));
            Assert.Equal(new[] { "'Quality' must be between 1 and 100." }, parameters[1].Validate().Select(e => e.ErrorText));
            // "tiff" is not one of the Select's items, so Reset throws instead of storing it.
            Assert.Throws<FormatException>(() => parameters[0].Reset(new ParameterModel(new Dictionary<string, object> { ["TargetType"] = "tiff" })));
        }
    }
}
