// Stand-in for the product's web services (the skills service and the update server), which can't be had.
// Plain XML over HTTP on 127.0.0.1:<port>, computed from catalogue.xml beside the program:
//   GET  /blueprint?command=…(one per recipe step)&fileTypes=a;b&forceCloud=&alternatives=   -> <Blueprint>
//   GET  /search?text=&fileTypes=          -> <SearchResults><SearchResult DisplayString HighlightString/>…
//   GET  /categories?fileTypes=            -> <Categories><Category Name><Skill Command Label Description/>…
//   GET  /recommendations?max=&maxInterests=&fileTypes=  -> <Recommendations TotalCount><Group Key><Command Text IsInterest/>…
//   GET  /packages/<id>.<version>.nupkg    -> the skill package (packed by the build into packages/)
//   GET  /latest.xml                       -> the latest version, for the updater
//   POST /ratings, /telemetry…             -> accepted (ratings are logged to the console)
//   POST /run/<skill id>                   -> 403 <Error Type="InvalidActivation"/>: cloud skills are refused
// Errors are <Error Type Message/>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ValberaServer
{
    public static class Program
    {
        private static readonly string Directory = AppDomain.CurrentDomain.BaseDirectory;
        private static List<XElement> _skills;

        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("Usage: ValberaServer <port>");
                return 1;
            }
            _skills = XElement.Load(Path.Combine(Directory, "catalogue.xml")).Elements("Skill").ToList();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"Listening on http://127.0.0.1:{port}/");
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Trim('/');
            var query = request.QueryString;
            var types = (query["fileTypes"] ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                if (request.HttpMethod == "POST")
                {
                    var body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                    if (path.StartsWith("run"))
                        Reply(context, 403, Error("InvalidActivation", "This activation is not valid for cloud skills."));
                    else if (path == "ratings")
                    {
                        Console.WriteLine("Rating: " + XElement.Parse(body).ToString(SaveOptions.DisableFormatting));
                        Reply(context, 204, null);
                    }
                    else if (path.StartsWith("telemetry"))
                        Reply(context, 204, null);
                    else
                        Reply(context, 404, Error("NotFound", path));
                    return;
                }
                switch (path)
                {
                    case "": Reply(context, 200, new XElement("ValberaServer")); break;
                    case "blueprint": Reply(context, 200, Blueprint(query.GetValues("command") ?? new string[0], types, query["forceCloud"] == "True", query["alternatives"] != "False", BaseUrl(request))); break;
                    case "search": Reply(context, 200, Search(query["text"] ?? "", types)); break;
                    case "categories": Reply(context, 200, Categories(types)); break;
                    case "recommendations": Reply(context, 200, Recommendations(types, int.Parse(query["max"] ?? "3"), int.Parse(query["maxInterests"] ?? "3"))); break;
                    default:
                        var file = path == "latest.xml" ? Path.Combine(Directory, path)
                            : path.StartsWith("packages/") ? Path.Combine(Directory, "packages", Path.GetFileName(path)) : null;
                        if (file != null && File.Exists(file))
                        {
                            var bytes = File.ReadAllBytes(file);
                            context.Response.ContentType = file.EndsWith(".xml") ? "application/xml" : "application/octet-stream";
                            context.Response.ContentLength64 = bytes.Length;
                            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                            context.Response.Close();
                        }
                        else
                            Reply(context, 404, Error("NotFound", path));
                        break;
                }
            }
            catch (Exception ex)
            {
                Reply(context, 400, Error("BadRequest", ex.Message));
            }
        }

        private static string BaseUrl(HttpListenerRequest request) => $"{request.Url.Scheme}://{request.Url.Authority}/";

        private static XElement Error(string type, string message) => new XElement("Error", new XAttribute("Type", type), new XAttribute("Message", message));

        private static void Reply(HttpListenerContext context, int status, XElement body)
        {
            context.Response.StatusCode = status;
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body.ToString());
                context.Response.ContentType = "application/xml; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }

        private static string Normalize(string text) => string.Join(" ", (text ?? "").ToLowerInvariant().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));

        private static IEnumerable<string> FileTypes(XElement skill) => skill.Element("FileTypes").Value.Split(new[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>How many of the types the skill accepts (all count when no type is given).</summary>
        private static int Handled(XElement skill, string[] types) => types.Length == 0 ? 1 : FileTypes(skill).Intersect(types).Count();

        private static bool IsCloud(XElement skill) => (string)skill.Attribute("Kind") == "Cloud";

        private static double Weight(XElement command) => double.Parse((string)command.Attribute("Weight") ?? "0", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>The skills' commands for the types, best first: (skill, command element).</summary>
        private static IEnumerable<(XElement Skill, XElement Command)> Commands(string[] types, bool forceCloud = false) =>
            _skills.Where(s => Handled(s, types) > 0 && (!forceCloud || IsCloud(s)))
                .SelectMany(s => s.Element("Commands").Elements("Command").Select(c => (s, c)))
                .OrderByDescending(e => Handled(e.s, types)).ThenByDescending(e => Weight(e.c));

        /// <summary>The skill element as a blueprint gives it: where to get the package or run the skill.</summary>
        private static XElement Manifest(XElement skill, string baseUrl)
        {
            var manifest = new XElement(skill);
            if (IsCloud(skill))
                manifest.SetAttributeValue("RunUrl", baseUrl + "run/" + Uri.EscapeDataString((string)skill.Attribute("FullId")));
            else
                manifest.SetAttributeValue("PackageUrl", $"{baseUrl}packages/{skill.Attribute("Package").Value}.{skill.Attribute("Version").Value}.nupkg");
            return manifest;
        }

        private static XElement Alternative(XElement skill, XElement command, string match = null)
        {
            var alternative = new XElement("Alternative", command.Attributes(), command.Elements("Option"));
            alternative.SetAttributeValue("FullId", skill.Attribute("FullId").Value);
            alternative.SetAttributeValue("Category", skill.Attribute("Category").Value);
            alternative.SetAttributeValue("Match", match ?? (string)command.Attribute("Match"));
            return alternative;
        }

        private static XElement Blueprint(string[] commands, string[] types, bool forceCloud, bool alternatives, string baseUrl)
        {
            commands = commands.Select(Normalize).ToArray();
            var blueprint = new XElement("Blueprint", new XAttribute("Command", string.Join(", ", commands)));
            if (commands.Length == 1)
            {
                var matches = Commands(types, forceCloud).Where(e => Normalize((string)e.Command.Attribute("Match")) == commands[0]).Take(alternatives ? int.MaxValue : 1).ToList();
                blueprint.Add(matches.Select(e => Alternative(e.Skill, e.Command)));
                blueprint.Add(matches.Select(e => e.Skill).Distinct().Select(e => Manifest(e, baseUrl)));
                return blueprint;
            }
            // A recipe of several steps: the best skill for each step, fed with the previous step's output type.
            var steps = new List<(XElement Skill, XElement Command)>();
            var stepTypes = types;
            foreach (var command in commands)
            {
                var match = Commands(stepTypes, forceCloud).FirstOrDefault(e => Normalize((string)e.Command.Attribute("Match")) == command);
                if (match.Skill == null)
                    return blueprint;
                steps.Add(match);
                var extension = match.Command.Elements("Option").FirstOrDefault(o => (string)o.Attribute("Key") == "Extension")?.Value ?? (string)match.Skill.Attribute("OutputType");
                stepTypes = extension != null ? new[] { extension } : stepTypes;
            }
            var cardinalities = steps.Select(e => (string)e.Skill.Attribute("Cardinality")).ToList();
            var sequence = new XElement("Skill",
                new XAttribute("Kind", "Sequence"),
                new XAttribute("FullId", "Sequence:" + string.Join("+", steps.Select(e => e.Skill.Attribute("FullId").Value))),
                new XAttribute("Title", string.Join(", then ", commands)),
                new XAttribute("Category", steps[0].Skill.Attribute("Category").Value),
                new XAttribute("Cardinality", cardinalities.Contains("TwoToOne") ? "TwoToOne" : cardinalities.Contains("XToOne") ? "XToOne" : "OneToOne"),
                new XElement(steps[0].Skill.Element("FileTypes")),
                steps.Select(e => new XElement("Step", new XAttribute("FullId", e.Skill.Attribute("FullId").Value), e.Command.Elements("Option"))));
            blueprint.Add(new XElement("Alternative", new XAttribute("FullId", sequence.Attribute("FullId").Value), new XAttribute("Match", commands[0]),
                new XAttribute("Category", sequence.Attribute("Category").Value), new XAttribute("Weight", "1")));
            blueprint.Add(sequence);
            blueprint.Add(steps.Select(e => e.Skill).Distinct().Select(e => Manifest(e, baseUrl)));
            return blueprint;
        }

        /// <summary>Commands in which every word of the text begins a word.</summary>
        private static XElement Search(string text, string[] types)
        {
            var words = Normalize(text).Split(' ');
            var results = Commands(types).Select(e => (string)e.Command.Attribute("Match"))
                .Where(match => words.All(w => Normalize(match).Split(' ').Any(m => m.StartsWith(w))))
                .Distinct().Take(10);
            return new XElement("SearchResults", results.Select(match => new XElement("SearchResult",
                new XAttribute("DisplayString", match), new XAttribute("HighlightString", text.Trim()))));
        }

        private static XElement Categories(string[] types)
        {
            return new XElement("Categories", Commands(types).Where(e => (string)e.Command.Attribute("Presentation") == "true")
                .GroupBy(e => e.Skill.Attribute("Category").Value)
                .Select(g => new XElement("Category", new XAttribute("Name", g.Key), g.Select(e => new XElement("Skill",
                    new XAttribute("Command", e.Command.Attribute("Match").Value),
                    new XAttribute("Label", (string)e.Command.Attribute("Label") ?? e.Command.Attribute("Match").Value),
                    new XAttribute("Description", (string)e.Skill.Element("Description") ?? ""))))));
        }

        /// <summary>The best local commands per category, and cloud skills' commands as interests.</summary>
        private static XElement Recommendations(string[] types, int max, int maxInterests)
        {
            var commands = Commands(types).ToList();
            var usual = commands.Where(e => !IsCloud(e.Skill)).GroupBy(e => e.Skill.Attribute("Category").Value)
                .SelectMany(g => g.Take(max).Select(e => (g.Key, e.Command, IsInterest: false)));
            var interests = commands.Where(e => IsCloud(e.Skill)).Take(maxInterests).Select(e => (Key: e.Skill.Attribute("Category").Value, e.Command, IsInterest: true));
            return new XElement("Recommendations", new XAttribute("TotalCount", commands.Select(e => (string)e.Command.Attribute("Match")).Distinct().Count()),
                usual.Concat(interests).GroupBy(e => e.Key).Select(g => new XElement("Group", new XAttribute("Key", g.Key),
                    g.Select(e => new XElement("Command", new XAttribute("Text", e.Command.Attribute("Match").Value), new XAttribute("IsInterest", e.IsInterest))))));
        }
    }
}
