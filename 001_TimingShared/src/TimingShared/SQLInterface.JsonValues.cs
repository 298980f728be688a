/*
 * Reads int, double and bool values from JSON tokens passed as dynamic, returning the caller's
 * default when the token is missing or holds a JSON null.
 */
using System;
using Newtonsoft.Json.Linq;

namespace TimingShared
{
    public partial class SQLInterface
    {
        private int GetJsonInt(dynamic json, int defaultValue)
        {
            // A C# null reference and a JSON null token are different cases, so both are checked
            // before casting.
            if (json != null)
            {
                if (JTokenType.Null != json.Type)
                {
                    // The cast is resolved at runtime through the dynamic token.
                    return (int)json;
                }
            }

            return defaultValue;
        }

        private double GetJsonDouble(dynamic json, double defaultValue)
        {
            if (json != null)
            {
                if (JTokenType.Null != json.Type)
                {
                    return (double)json;
                }
            }

            // Example: a null token with default 0.5 returns 0.5.
            return defaultValue;
        }

        private bool GetJsonBool(dynamic json, bool defaultValue)
        {
            if (json != null)
            {
                if (JTokenType.Null != json.Type)
                {
                    return (bool)json;
                }
            }

            return defaultValue;
        }
    }
}
