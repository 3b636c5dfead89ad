/*
 * Builds a one-step recipe from the given parameters and the view model's last command and output
 * settings, serializes it as XML and writes it to a new file under the user's roaming
 * application-data folder, returning that file's path.
 */
using Valbera.Core;
using Valbera.Core.Plugins.Manifests.Parameters;
using Valbera.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Valbera
{
    public static class RecipeManager
    {
        public static string Save(List<IParameter> parameters, string outputDirectory, UIMainWindowViewModel viewModel)
        {
            // Each parameter's SaveConfig result is stored under its Id; ToDictionary throws on a
            // repeated key, so every parameter Id must be unique.
            var parametersDictionary = parameters.ToDictionary(e => e.Id, e => (object)e.SaveConfig());
            var recipe = new Recipe()
            {
                Version = "1",
                Name = viewModel.LastCommandText,
                Sequence = new List<RecipeStep>()
                {
                    new RecipeStep()
                    {
                        Command = viewModel.LastCommandText,
                        Parameters = parametersDictionary,
                    },
                },
                OutputDirectory = outputDirectory,
                OutputFileNameConflictStrategy = viewModel.OutputFileNameConflictStrategy,
                OutputPathTemplate = viewModel.OutputPathTemplate
            };

            var recipesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Valbera", "recipes");
            // Creating the folder when it is missing lets the write below succeed on a first save.
            if (!Directory.Exists(recipesPath))
            {
                Directory.CreateDirectory(recipesPath);
            }

            // A fresh GUID name means each save produces a new file and never overwrites an
            // earlier recipe.
            var result = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Valbera", "recipes", Guid.NewGuid() + ".recipe");
            File.WriteAllText(result, recipe.SaveAsXml());

            return result;
        }
    }
}
