/*
 * Declares an enum with eight members, each naming one CSV code-set file.
 */
namespace IxreNix.DaldeLio.CodeSets
{
    public enum CsvFileEnum
    {
        ICD10_Diags,
        ICD10_Procs,
        ICM9_Diags,
        ICM9_Procs,
        States,
        ZipCodes,
        CountryCodes_ISO_3166_1,
        Subdivisions_ISO_3166_2
    }
}
