/*
 * Reports the process's current working directory. It ignores both the attribute values and the
 * parameters.
 */
using System.IO;
using MelmeTro;
using MelmeTro.Formatters;
using FormulaEngine;

namespace MelmeTro.Formatters
{
    public class getcwd : RSBFormatter
    {
        public string Info()
        {
            return "<rsb:info title='[rss:attr | getcwd()]' desc='Returns the current working directory.'>" + Core.FPATHNS + "<output desc='The current working directory.'/></rsb:info>";
        }

        public string Format(string[]aval, string[] param)
        {
            try
            {
                return Directory.GetCurrentDirectory();
            }
            catch (IOException e)
            {
                throw new RSBException(GeneralHelper.GetTypeName(this), "Could not get current directory: " + GeneralHelper.GetExceptionMessage(e));
            }
        }

    }
} //end of namespace
