// Where the standards come from: each APFFileEnum member is read from the DaldeLio assembly's
// embedded resource whose manifest name ends with "<member>.json", i.e. the file
// src/DaldeLio/APF/<member>.json (embedded by the csproj's src/**/*.json), unless Initialize is
// given the path of an APF file.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace DaldeLio
{
    /// <summary>
    /// The APF standards shipped as embedded resources, one per implementation guide.
    /// </summary>
    public enum APFFileEnum
    {
        Claim_5010x222A1,
        Claim_5010x223A2,
        Claim_5010x224A2,
        Payment_5010x221A1,
        Enrollment_5010X220A1,
        EligibilityRequest_5010X279A1,
        EligibilityResponse_5010X279A1,
        ClaimStatusRequest_5010X212,
        ClaimStatusResponse_5010X212,
        ClaimCA_5010X214,
        ClaimAttachments_6020X316,
        PremiumPayment_5010X218,
        ServiceReview_5010X217_Request,
        ServiceReview_5010X217_Response
    }

    /// <summary>
    /// Loads each APF standard once per process, wires it (parents, ordinals, expected-segment
    /// lists) and hands the same instance to every caller.
    /// </summary>
    public static class APFFactory
    {
        static readonly ConcurrentDictionary<APFFileEnum, TransactionSetStandard> Standards =
            new ConcurrentDictionary<APFFileEnum, TransactionSetStandard>();

        static readonly object LoadLock = new object();

        /// <summary>
        /// Loads the standard unless it is already loaded; a standard that cannot be loaded is
        /// reported on the console and left out, so GetOrInitialize returns null for it.
        /// </summary>
        /// <param name="path">An APF file to read instead of the embedded resource.</param>
        public static void Initialize(APFFileEnum file, string path = null)
        {
            lock (LoadLock)
            {
                if (Standards.ContainsKey(file)) return;
                try
                {
                    var json = path != null ? File.ReadAllText(path) : ReadResource(file);
                    var ts = JsonConvert.DeserializeObject<TransactionSetStandard>(json, new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.Auto,
                        SerializationBinder = new ModelBinder()
                    });
                    Wire(ts);
                    Standards[file] = ts;
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[APFFactory] {file} could not be loaded: {ex.Message}");
                }
            }
        }

        public static T GetOrInitialize<T>(APFFileEnum file) where T : class
        {
            Initialize(file);
            return Standards.TryGetValue(file, out var ts) ? ts as T : null;
        }

        static string ReadResource(APFFileEnum file)
        {
            var assembly = typeof(APFFactory).Assembly;
            var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith($".{file}.json"));
            if (resourceName == null)
                throw new FileNotFoundException($"Embedded resource '{file}.json' not found.");

            using (var reader = new StreamReader(assembly.GetManifestResourceStream(resourceName)))
                return reader.ReadToEnd();
        }

        static void Wire(TransactionSetStandard ts)
        {
            // Parents first: ordinals, paths and variable names are computed from them.
            SetParents(ts, ts.Children, null);
            if (string.IsNullOrEmpty(ts.VariableName)) ts.VariableName = ts.GenerateVariableName();
            var loops = ts.GetAllLoops(true);
            var segments = ts.GetAllSegments(true);

            foreach (var loop in loops)
                loop.Ordinal = loop.CalculateOrdinal();
            foreach (var loop in loops)
            {
                loop.OrdinalPath = loop.CalculateOrdinalPath();
                if (string.IsNullOrEmpty(loop.VariableName)) loop.VariableName = loop.GenerateVariableName();
            }

            foreach (var segment in segments)
            {
                segment.Ordinal = segment.CalculateOrdinal();
                segment.OrdinalPath = segment.CalculateOrdinalPath();
                if (string.IsNullOrEmpty(segment.VariableName)) segment.VariableName = segment.GenerateVariableName();

                foreach (var element in segment.Elements ?? new List<ElementStandard>())
                {
                    element.ParentSegment = segment;
                    SetOrdinal(element);
                    if (element is CompositeElement composite)
                    {
                        foreach (var component in composite.Elements ?? new List<ElementStandard>())
                        {
                            component.ParentSegment = segment;
                            component.ParentElement = composite;
                            SetOrdinal(component);
                        }
                        foreach (var rule in composite.Rules ?? new List<SyntaxRule>())
                            rule.Parent = composite;
                    }
                }
                foreach (var rule in segment.Rules ?? new List<SyntaxRule>())
                    rule.Parent = segment;
            }

            // The validators append the envelope links to these lists, so none may stay null.
            foreach (var segment in segments)
            {
                if (segment.PreExpectedSegmentsIdsAfter == null) segment.PreExpectedSegmentsIdsAfter = new List<string>();
                segment.PreExpectedSegmentsAfter = segment.PreExpectedSegmentsIdsAfter
                    .Select(id => segments.FirstOrDefault(s => s.UniqueId == id))
                    .Where(s => s != null)
                    .ToList();
            }

            ts.BustSegmentsNameCache = true;
        }

        static void SetParents(TransactionSetStandard ts, IEnumerable<IEdiPart> parts, LoopStandard parent)
        {
            foreach (var part in parts.OfType<PartStandard>())
            {
                part.TransactionSet = ts;
                part.ParentLoop = parent;
                if (part is LoopStandard loop && loop.Children != null)
                    SetParents(ts, loop.Children, loop);
            }
        }

        static void SetOrdinal(ElementStandard element)
        {
            element.Ordinal = element.CalculateOrdinal();
            element.OrdinalPath = element.CalculateOrdinalPath();
            if (string.IsNullOrEmpty(element.VariableName)) element.VariableName = element.GenerateVariableName();
        }

        /// <summary>
        /// Resolves "$type" names to the standards model types only.
        /// </summary>
        class ModelBinder : ISerializationBinder
        {
            static readonly Dictionary<string, Type> Allowed = new[]
            {
                typeof(TransactionSetStandard), typeof(TableStandard), typeof(LoopStandard), typeof(SegmentStandard),
                typeof(ElementStandard), typeof(CompositeElement), typeof(SyntaxRule), typeof(SemanticRule),
                typeof(SemanticRuleClause)
            }.ToDictionary(t => t.FullName);

            public Type BindToType(string assemblyName, string typeName)
            {
                if (assemblyName == typeof(APFFactory).Assembly.GetName().Name && Allowed.TryGetValue(typeName, out var type))
                    return type;
                throw new JsonSerializationException($"Type '{typeName}, {assemblyName}' is not allowed in an APF.");
            }

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = serializedType.Assembly.GetName().Name;
                typeName = serializedType.FullName;
            }
        }
    }
}
