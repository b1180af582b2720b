using System;

namespace MelmeTro.System
{
    [Serializable]
    public class RecordIdentity
	{
        public String PKV;
        public String PKF;
	}
}
