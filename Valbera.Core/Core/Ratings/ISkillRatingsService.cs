using System;
using System.Threading.Tasks;

namespace Valbera.Core.Ratings
{
    public interface ISkillRatingsService
    {
        Task PostSkillRating(SkillRating rating);
    }

    /// <summary>A user's rating (1–5) of a skill session.</summary>
    public class SkillRating
    {
        public int Rating { get; set; }
        public Guid SessionId { get; set; }
    }
}
