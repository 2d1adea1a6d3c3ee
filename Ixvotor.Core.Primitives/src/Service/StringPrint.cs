/*
 * Accumulates debug text in a caller-supplied StringBuilder, but only while NLog debug logging is
 * enabled. The text comes from callbacks, so strings are not built otherwise. PrintDebug then
 * writes the accumulated text at debug level.
 */
using System;
using System.Linq;
using System.Text;
using NLog;


namespace Ixvotor.Core.Primitives.Service
{
    internal class StringPrint
    {
        protected static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private StringBuilder _sb;

        public StringPrint(StringBuilder sb)
        {
            _sb = sb;
        }

        public void AppendLine(Func<string> callback)
        {
            if (logger.IsDebugEnabled) 
            {
                // A null callback yields a null string, which AppendLine turns into just a line
                // break and Append ignores.
                _sb.AppendLine(callback?.Invoke());
            }
        }

        public void Append(Func<string> callback)
        {
            if (logger.IsDebugEnabled)
            {
                _sb.Append(callback?.Invoke());
            }
        }

        public StringBuilder GetStringBuilder()
        {
            return this._sb;
        }

        public override string ToString()
        {
            return this._sb.ToString();
        }

        public void PrintDebug() 
        {
            // PrintDebug logs whatever the builder holds, including text appended directly through
            // GetStringBuilder.
            logger.Debug(ToString());
        }
    }
}
