/*
 * A skill whose preview is a stream of media content.
 */
using System.IO;

namespace Valbera.Integration.Preview.Media
{
    public abstract class SkillWithMediaPreview : SkillWithPreview<Stream>
    {
    }
}
