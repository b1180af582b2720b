/*
 * Serializable pair of string fields, PKV and PKF, with no behavior.
 */
using System;

namespace MelmeTro
{
    [Serializable]
    public class RecordIdentity
	{
        public String PKV;
        public String PKF;
	}
}
