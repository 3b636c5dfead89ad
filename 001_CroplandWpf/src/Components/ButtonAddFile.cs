/*
 * Extends Button with dependency properties that let a style or template set a border thickness,
 * brushes for the hover and pressed states, and the geometry, size, stretch and rotation of a
 * drawn path, plus a flag for a rotate animation. The class has no logic of its own beyond storing
 * these values. Unlike BusyIndicator and TimePicker, it does not override its default style key.
 * So it keeps Button's key, and its look comes from whatever style is applied to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CroplandWpf.Components
{
    public class ButtonAddFile : Button
    {
        /// <summary>
        /// Defaults to zero thickness on every side. It is separate from the inherited
        /// BorderThickness, so setting one does not change the other.
        /// </summary>
        public static readonly DependencyProperty ButtonBorderThicknessProperty = DependencyProperty.Register("ButtonBorderThickness",
                                                                                                                typeof(Thickness),
                                                                                                                typeof(ButtonAddFile),
                                                                                                                new PropertyMetadata(new Thickness(0)));
        /// <summary>
        /// Typed as SolidColorBrush, so only solid brushes are accepted; assigning a gradient or
        /// image brush fails the dependency property's type check. No default is given, so it
        /// starts as null.
        /// </summary>
        public static readonly DependencyProperty BorderOnMouseEnterProperty = DependencyProperty.Register("BorderOnMouseEnter",
                                                                                                                typeof(SolidColorBrush),
                                                                                                                typeof(ButtonAddFile),
                                                                                                                new PropertyMetadata());
        /// <summary>
        /// Starts as null like the other brush properties; it has a value only once a style,
        /// binding or code sets one.
        /// </summary>
        public static readonly DependencyProperty BackgroundOnMouseEnterProperty = DependencyProperty.Register("BackgroundOnMouseEnter",
                                                                                                                typeof(SolidColorBrush),
                                                                                                                typeof(ButtonAddFile),
                                                                                                                new PropertyMetadata());
        /// <summary>
        /// The registered name string must match the CLR property name, BackgroundMouseDown, for
        /// XAML and bindings to resolve it.
        /// </summary>
        public static readonly DependencyProperty BackgroundMouseDownProperty = DependencyProperty.Register("BackgroundMouseDown",
                                                                                                                typeof(SolidColorBrush),
                                                                                                                typeof(ButtonAddFile),
                                                                                                                new PropertyMetadata());
        /// <summary>
        /// Foreground brush for the hover state; null until set.
        /// </summary>
        public static readonly DependencyProperty ForegroundOnMouseEnterProperty = DependencyProperty.Register("ForegroundOnMouseEnter",
                                                                                                                typeof(SolidColorBrush),
                                                                                                                typeof(ButtonAddFile),
                                                                                                                new PropertyMetadata());
        /// <summary>
        /// Geometry of the drawn path; null by default.
        /// </summary>
        public static readonly DependencyProperty PathDataProperty = DependencyProperty.Register("PathData",
                                                                                                    typeof(Geometry),
                                                                                                    typeof(ButtonAddFile),
                                                                                                    new PropertyMetadata());
        /// <summary>
        /// Rotation in degrees. With no default in the metadata, it starts at 0.0.
        /// </summary>
        public static readonly DependencyProperty RotatePathDegreeProperty = DependencyProperty.Register("RotatePathDegree",
                                                                                                        typeof(Double),
                                                                                                        typeof(ButtonAddFile),
                                                                                                        new PropertyMetadata());
        /// <summary>
        /// Starts at 0.0, the type default, because the metadata gives no default value; PathHeight
        /// below behaves the same way.
        /// </summary>
        public static readonly DependencyProperty PathWidthProperty = DependencyProperty.Register("PathWidth",
                                                                                                typeof(Double),
                                                                                                typeof(ButtonAddFile),
                                                                                                new PropertyMetadata());
        public static readonly DependencyProperty PathHeightProperty = DependencyProperty.Register("PathHeight",
                                                                                                typeof(Double),
                                                                                                typeof(ButtonAddFile),
                                                                                                new PropertyMetadata());
        /// <summary>
        /// With no default given, this starts at Stretch.None, the enum's zero value.
        /// </summary>
        public static readonly DependencyProperty PathStretchProperty = DependencyProperty.Register("PathStretch",
                                                                                                typeof(Stretch),
                                                                                                typeof(ButtonAddFile),
                                                                                                new PropertyMetadata());
        /// <summary>
        /// Boolean flag that starts false.
        /// </summary>
        public static readonly DependencyProperty UseRotateAnimationProperty = DependencyProperty.Register("UseRotateAnimation",
                                                                                                            typeof(Boolean),
                                                                                                            typeof(ButtonAddFile),
                                                                                                            new PropertyMetadata());
        /// <summary>
        /// These CLR wrappers only call GetValue and SetValue. XAML and bindings go straight to the
        /// dependency property, so any logic added to these accessors would be bypassed by them.
        /// </summary>
        public Thickness ButtonBorderThickness
        {
            get => (Thickness)GetValue(ButtonBorderThicknessProperty);
            set => SetValue(ButtonBorderThicknessProperty, value);
        }
        public SolidColorBrush BorderOnMouseEnter
        {
            get => (SolidColorBrush)GetValue(BorderOnMouseEnterProperty);
            set => SetValue(BorderOnMouseEnterProperty, value);
        }
        public SolidColorBrush BackgroundOnMouseEnter
        {
            get => (SolidColorBrush)GetValue(BackgroundOnMouseEnterProperty);
            set => SetValue(BackgroundOnMouseEnterProperty, value);
        }
        public SolidColorBrush BackgroundMouseDown
        {
            get => (SolidColorBrush)GetValue(BackgroundMouseDownProperty);
            set => SetValue(BackgroundMouseDownProperty, value);
        }
        public SolidColorBrush ForegroundOnMouseEnter
        {
            get => (SolidColorBrush)GetValue(ForegroundOnMouseEnterProperty);
            set => SetValue(ForegroundOnMouseEnterProperty, value);
        }
        public Geometry PathData
        {
            get => (Geometry)GetValue(PathDataProperty);
            set => SetValue(PathDataProperty, value);
        }
        public Double RotatePathDegree
        {
            get => (Double)GetValue(RotatePathDegreeProperty);
            set => SetValue(RotatePathDegreeProperty, value);
        }
        public Double PathWidth
        {
            get => (Double)GetValue(PathWidthProperty);
            set => SetValue(PathWidthProperty, value);
        }
        public Double PathHeight
        {
            get => (Double)GetValue(PathHeightProperty);
            set => SetValue(PathHeightProperty, value);
        }
        public Stretch PathStretch
        {
            get => (Stretch)GetValue(PathStretchProperty);
            set => SetValue(PathStretchProperty, value);
        }
        public Boolean UseRotateAnimation
        {
            get => (Boolean)GetValue(UseRotateAnimationProperty);
            set => SetValue(UseRotateAnimationProperty, value);
        }
    }
}
