namespace DaldeLio
{
    /// <summary>
    /// Builds the code of an error as listed in ignored-error-code lists, e.g.
    /// "837-SNIP1-MandatoryField".
    /// </summary>
    public static class EdiErrorCodeComposer
    {
        public static string Compose(string transactionSetId, EdiErrorSnipLevel snipLevel, ErrorCodeEnum errorCode)
            => $"{transactionSetId}-SNIP{(int)snipLevel}-{errorCode}";
    }
}
