using System.Linq;
using DaldeLio;
using UnitTests;

namespace WinFormsTests
{
    /// <summary>
    /// The two-claim 837P with two faults, validated once: the second claim's total is not the sum of
    /// its line (a segment error on CLM, the first segment of loop 2300) and the first DTP02 is not an
    /// allowed qualifier (a field error).
    /// </summary>
    public sealed class FaultyClaims
    {
        public Interchange Interchange { get; }
        public Validator Validator { get; }

        public FaultyClaims()
        {
            var sample = GuideSamples.Professional837TwoClaims;
            var set = sample.Set;
            set.First(s => s[0] == "CLM" && s[1] == "CLM002")[2] = "60";
            set.First(s => s[0] == "DTP")[2] = "D9";
            Interchange = EdiBuilder.Build(sample.Gs01, sample.Gs08, set);
            Validator = Validator.GetValidator(Interchange);
            Validator.ValidateInterchange();
        }

        public Segment SecondClaim => Interchange.Segments.First(s => s.ID == "CLM" && s[1] == "CLM002");
    }
}
