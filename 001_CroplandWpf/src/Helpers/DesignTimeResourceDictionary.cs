/*
 * A ResourceDictionary whose DesignTimeSourceUri setter assigns Source only outside the designer;
 * in design mode the value is dropped, and the getter returns whatever Source holds.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace CroplandWpf.Helpers
{
    public class DesignTimeResourceDictionary : ResourceDictionary
    {
        static DependencyObject designTimeCheckObject = new DependencyObject();

        public Uri DesignTimeSourceUri
        {
            get
            {
                return this.Source;
            }

            set
            {
                if (DesignerProperties.GetIsInDesignMode(designTimeCheckObject)) 
                    return;

                this.Source = value;
            }
        }
    }
}
