/*
 * Provides two attributes that tag list properties with their remote names. SPSRpcAttribute also
 * converts a property's string form into the value its RPC name expects.
 */
using System;

namespace Talnelio.Common.SPS2003Handler
{
    public sealed class SPSRpcAttribute : Attribute
    {
        public string Name;
        public SPSRpcAttribute(string name)
        {
            this.Name = name;

        }

        /// <summary>
        /// Matches Name ordinally and expects value exactly "True" or "False", as bool.ToString
        /// writes them. AllowMultiVote and showUsernames give "on" or "off", DisableAttachments
        /// gives "1" or "2", GlobalMtgDataList inverts the value, and EnableAssignToEmail gives "1"
        /// or "0". Any other name or value is returned unchanged.
        /// </summary>
        public string GetRpcValue(string value)
        {
            if (Name == "AllowMultiVote" || Name == "showUsernames")
            {
                if (value == "True")
                    return "on";
                else if (value == "False")
                    return "off";
                else
                {
                    return value;
                }
            }
            else if (Name == "DisableAttachments")
            {
                if (value == "True")
                    return "1";
                else if (value == "False")
                    return "2";
                else
                    return value;

            }
            else if (Name == "GlobalMtgDataList")
            {
                if (value == "True")
                    return "False";
                else if (value == "False")
                    return "True";
                else
                    return value;
            }
            else if (Name == "EnableAssignToEmail")
            {
                if (value == "True")
                    return "1";
                else if (value == "False")
                    return "0";
                else
                    return value;
            }



            return value;

        }

    }

    public sealed class RemoteListPropertyAttribute : Attribute
    {
        public string Name;
        public RemoteListPropertyAttribute(string name)
        {
            this.Name = name;

        }

        /// <summary>
        /// Returns the value unchanged.
        /// </summary>
        public string GetValue(string value)
        {
            return value;
        }
    }
}
