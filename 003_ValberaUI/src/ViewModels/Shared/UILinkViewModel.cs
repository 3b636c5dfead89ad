/*
 * Holds a link's text, Uri and command; Command is get-only, so the parameterless constructor
 * leaves it null.
 */
using System;
using System.Windows.Input;
using CroplandWpf.MVVM;

namespace Valbera.UI.ViewModels.Shared
{
    public class UILinkViewModel
    {
        public UILinkViewModel(){}
        public UILinkViewModel(string text, Uri url, ICommand command)
        {
            Text = text;
            Url = url;
            Command = command;
        }

        public string Text { get; set; }
        public Uri Url { get; set; }
        public ICommand Command { get; }
    }
}
