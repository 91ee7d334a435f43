using System.Collections.Generic;
using System.Linq;

namespace DaldeLio
{
    public abstract partial class Validator
    {
        public virtual void ValidateInterchange()
        {
        }

        public virtual void ValidateInterchangeLegacy()
        {
        }

        public static Validator GetValidator(Interchange interchange)
        {
            return null;
        }
    }
}
