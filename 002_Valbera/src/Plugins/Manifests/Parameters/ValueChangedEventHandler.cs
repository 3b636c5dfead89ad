/*
 * Signature for notifications that a parameter value changed.
 */
namespace Valbera.Plugins.Manifests.Parameters
{
    public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs e);
}
