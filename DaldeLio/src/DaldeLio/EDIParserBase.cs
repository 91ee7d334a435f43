/*
 * Abstract base holding shared parser constants: newline and carriage-return characters, a default
 * log level of Error, and a set of line-break, tab, form-feed and tilde characters.
 */
using IxreNix.DaldeLio;
using System.Collections.Generic;

namespace DaldeLio
{
    public abstract class EDIParserBase
    {
        public const char NL = '\n';
        public const char CR = '\r';
        public LogLevelEnum debugLevel = LogLevelEnum.Error;
        public readonly List<char> NLCR = new List<char>() { NL, CR };
        public readonly char[] BytesBlockTrash = { NL, CR, '\t', '\f', '~' }; //12 is ascii (form feed)
    }
}
