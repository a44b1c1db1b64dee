/*
 * Attribute for properties and fields holding one Encrypt flag, set by the constructor and
 * changeable afterwards.
 */
using System;

namespace Talnelio.Common
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class EncryptedAttribute : Attribute
    {
        private bool encrypt;

        public EncryptedAttribute(bool encrypt)
        {
            this.encrypt = encrypt;
        }

        public bool Encrypt
        {
            get { return encrypt; }
            set { encrypt = value; }
        }
    }

    
}
