using System;
using System.Collections.Generic;

namespace Valbera.Integration
{
    /// <summary>
    /// One call of a skill: the job's inputs with the parameters, within a registered session.
    /// </summary>
    public class SkillRequest
    {
        public IList<FileInput> Input { get; set; }
        public ParameterModel Model { get; set; }
        public string SkillId { get; set; }
        public Guid SessionId { get; set; }
    }
}
