/*
 * Wraps one input file with its type id, folder and tag for display. Extension methods turn
 * collections of these items into sorted, distinct extension and type-id lists, a semicolon-joined
 * id string, or lazily built FileInput records.
 */
using CroplandWpf.MVVM;
using Valbera.Integration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Valbera.UI.ViewModels
{
	public class UIFileItemViewModel : ViewModelBase
	{
		#region Construction

		public UIFileItemViewModel(string fileName, string fileTypeId, string folder, string tag)
		{
            if (!String.IsNullOrEmpty(fileName))
                ExtendedFileInfo = new ExtendedFileInfo(fileName);

			FileTypeId = fileTypeId;
			Folder = folder;
			Tag = tag;
		}

		public UIFileItemViewModel()
		{
		}

		#endregion

		public ExtendedFileInfo ExtendedFileInfo { get; set; }

		public string Title => ExtendedFileInfo.Title;

		public string FileTypeId { get; }

		public string Extension { get { return ExtendedFileInfo.Extension; } }

		public string Folder { get; set; }

		public string Tag { get; set; }
	}

	public static class UIFileItemViewModelHelpers
	{
		/// <summary>
		/// Cuts as many trailing characters from the file's directory as Folder is long. For
		/// example, directory C:\in\sub with Folder sub gives C:\in\. A null Folder removes
		/// nothing, and a null directory gives null.
		/// </summary>
		public static string GetBaseDirectory(this UIFileItemViewModel inputFile)
		{
			var dir = inputFile.ExtendedFileInfo.DirectoryName;

			return dir?.Substring(0, dir.Length - (inputFile.Folder?.Length ?? 0));
		}

		public static string[] Extensions(this IEnumerable<UIFileItemViewModel> inputFiles)
		{
			return inputFiles
				.Select(_ => Integration.Utils.FileUtils.GetExtension(_.ExtendedFileInfo.FileInfo))
				.Distinct()
				.OrderBy(_ => _)
				.ToArray();
		}

		public static string[] FileTypeIds(this IEnumerable<UIFileItemViewModel> inputFiles)
		{
			// An item with no FileTypeId falls back to its extension, and duplicates collapse
			// before sorting. For example, ids b, a, b give a, b, which FileTypeIdsJoined turns
			// into a;b.
			return inputFiles
				.Select(_ => String.IsNullOrEmpty(_.FileTypeId) ? _.ExtendedFileInfo.Extension : _.FileTypeId)
				.Distinct()
				.OrderBy(_ => _)
				.ToArray();
		}

		public static string FileTypeIdsJoined(this IEnumerable<UIFileItemViewModel> inputFiles)
		{
			return String.Join(";", inputFiles.FileTypeIds());
		}

		public static IEnumerable<FileInput> ToFileInput(this IEnumerable<UIFileItemViewModel> inputFiles)
		{
			return inputFiles
				.Select(_ => new FileInput(_.ExtendedFileInfo.FullName, _.FileTypeId, _.Folder, _.Tag));
		}
	}
}
