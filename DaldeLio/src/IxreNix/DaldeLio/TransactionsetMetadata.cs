using DaldeLio;

namespace IxreNix.DaldeLio;

    //stuff that we need to retain through the entire pipeline for final file validation and creation
    public class TransactionsetMetadata
    {
        // Original filename of the 834 file
        public string OriginalFileName { get; set; }
        
        // original ISA controlnumber from incoming file
        public string OriginalInterchangeControlNumber { get; set; }
    
        // GS*AA*BBBBCCCC*2	
        public string OriginalGroupControlNumber { get; set; }

        // ST*834*003040011
        public string OriginalTransactionSetControlNumber { get; set; }

        /// <summary>
        /// Holds the parsed source set so final validation can compare against it.
        /// </summary>
        public TransactionSet OriginalTransactionSet { get; set; }
        
        public override string ToString()
        {
            // Identifies the source envelope in logs, e.g. ISA[000000001]-GS[2]-ST[0001].
            return $"ISA[{OriginalInterchangeControlNumber}]-GS[{OriginalGroupControlNumber}]-ST[{OriginalTransactionSetControlNumber}]";
        }

    }

    public class TransactionsetWithMetadata
    {
        public string TransactionSetString { get; set; }
        public TransactionsetMetadata Metadata { get; set; }
        public Interchange interchange { get; set; }
    }
