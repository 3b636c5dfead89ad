/*
 * Pairs a FileInfo with an optional tag; Name and FullName read straight through the FileInfo on
 * every access.
 */
using System.IO;
using CroplandWpf.MVVM;

namespace Valbera.UI.ViewModels
{
	public class UIJobFileViewModel: ViewModelBase
	{
		public UIJobFileViewModel(FileInfo fileInfo, string tag = null)
		{
			FileInfo = fileInfo;
			Tag = tag;
		}

		public FileInfo FileInfo { get; set; }

		public string Name => FileInfo.Name;

		public string FullName => FileInfo.FullName;

		public string Tag { get; set; }
	}
}
