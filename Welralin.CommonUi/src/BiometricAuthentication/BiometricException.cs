/*
 * Exception type for biometric errors; its three constructors pass any message and inner exception
 * on to Exception.
 */
using System;

namespace Welralin.CommonUi.BiometricAuthentication
{
    public class BiometricException : Exception 
    {
        public BiometricException()
        {
        }
        
        public BiometricException(string Message) : base(Message)
        {
        }
        
        public BiometricException(string Message, Exception Inner) : base
            (Message, Inner)
        {
        }
    }
}
