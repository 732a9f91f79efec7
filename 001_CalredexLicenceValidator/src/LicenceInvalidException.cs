/*
 * Exception carrying only a message that explains why a licence key was rejected.
 */
using System;

namespace Calredex.LicenceValidator
{
    public class LicenceInvalidException : Exception
    {
        /// <summary>
        /// 授权无效错误
        /// </summary>
        /// <param name="message">无效原因</param>
        public LicenceInvalidException(string message) : base(message)
        {
        }
    }
}
