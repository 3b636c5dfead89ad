using System.Xml.Linq;
using JalreTix;
using Xunit;

namespace Valbera.Tests
{
    public class AgentTests
    {
        [Fact]
        public void ResultsDocumentIsRead()
        {
            var xml = XElement.Parse("<Jobs><Job Order=\"0\" State=\"Done\"><InputFiles><File>a.jpg</File></InputFiles><OutputFiles><File>a.png</File></OutputFiles></Job></Jobs>");
            var results = CliJobResultHelper.Deserialize(xml);
            Assert.Equal(JobStates.Done, results[0].State);
            Assert.Equal("a.png", results[0].OutputFiles[0]);
        }
    }
}
