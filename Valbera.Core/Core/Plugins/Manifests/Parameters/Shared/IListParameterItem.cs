/*
 * One choice of a list parameter: its Id and its title.
 */
namespace Valbera.Core.Plugins.Manifests.Parameters.Shared
{
    public interface IListParameterItem
    {
        object Id { get; }
        string Title { get; }
    }
}
