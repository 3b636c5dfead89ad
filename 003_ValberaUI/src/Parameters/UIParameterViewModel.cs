/*
 * Holds the display state of one parameter for WPF binding: a title, a help link with its own
 * flag, a required flag, a default value as text, visibility and full-size layout. Every setter
 * compares the incoming value with the stored one and raises PropertyChanged with that property's
 * name only on a change, so bindings refresh without redundant notifications. Visible starts true
 * while the other flags start false, and Set<T> gives derived classes the same
 * compare-store-notify step.
 */
using System.Runtime.CompilerServices;
using CroplandWpf.MVVM;
using Valbera.UI.ViewModels.Shared;

namespace Valbera.UI.Parameters
{
    public class UIParameterViewModel : ViewModelBase
    {
        private string _title;

        public string Title
        {
            get { return _title; }
            set
            {
                // String == compares content, so assigning an equal but separate string raises
                // nothing.
                if (value == _title) return;
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        private bool _hasHelpLink;

        /// <summary>
        /// Independent of HelpLink: assigning a link does not set this flag, so callers keep the
        /// two consistent themselves.
        /// </summary>
        public bool HasHelpLink
        {
            get { return _hasHelpLink; }
            set
            {
                if (value == _hasHelpLink) return;
                _hasHelpLink = value;
                OnPropertyChanged("HasHelpLink");
            }
        }

        private UILinkViewModel _helpLink;

        public UILinkViewModel HelpLink
        {
            get { return _helpLink; }
            set
            {
                // The static object.Equals tolerates null on either side, so clearing an already
                // null link stays silent.
                if (Equals(value, _helpLink)) return;
                _helpLink = value;
                OnPropertyChanged("HelpLink");
            }
        }

        private bool _required;

        public bool Required
        {
            get { return _required; }
            set
            {
                if (value == _required) return;
                _required = value;
                OnPropertyChanged("Required");
            }
        }

        private string _defaultValue;

        public string DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                if (value == _defaultValue) return;
                _defaultValue = value;
                OnPropertyChanged("DefaultValue");
            }
        }

        public UIParameterViewModel()
        {
            // The field defaults to false, so this assignment differs from it and raises
            // PropertyChanged for Visible during construction.
            Visible = true;
        }

        private bool _visible;

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (value == _visible) return;
                _visible = value;
                OnPropertyChanged("Visible");
            }
        }

        private bool _isFullSized;

        public bool IsFullSized
        {
            get { return _isFullSized; }
            set
            {
                if (value == _isFullSized) return;
                _isFullSized = value;
                OnPropertyChanged("IsFullSized");
            }
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged only when it differs from the current one.
        /// </summary>
        protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(value, field)) return;
            field = value;
            // CallerMemberName fills propertyName with the calling property's name, so a call from
            // a Visible setter notifies "Visible".
            OnPropertyChanged(propertyName);
        }
    }
}
