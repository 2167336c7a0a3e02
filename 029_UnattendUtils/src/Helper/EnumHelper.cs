/*
 * Turns text into a TEnum value, either from an @name='value'] predicate inside an XPath or from
 * an object's runtime type name, with an optional fallback that searches the text for any member
 * name. Every path logs and leaves default(TEnum) when nothing parses or an exception is caught,
 * so callers cannot tell a failed parse from a real default member.
 */
using System;

namespace UnattendUtils.Helper
{
    public class EnumHelper<TEnum> where TEnum : struct
    {
        #region GetValue

        /// <summary>
        /// according propertyName from xpath get result
        /// </summary>
        /// <param name="xPath"></param>
        /// <param name="propertyName"></param>
        /// <param name="result"></param>
        public static void GetEnumValue(string xPath, string propertyName, out TEnum result)
        {
            result = default(TEnum);
            var propertyValue = string.Empty;
            // GetXPathPropertyValue pulls the quoted value of the first predicate on propertyName;
            // without one the result stays default.
            if (!XPathHelper.GetXPathPropertyValue(xPath, propertyName, out propertyValue))
            {
                LogWrapper.Logger.Warn("EnumHelper GetEnumValue, propertyValue is empty!");
                return;
            }

            // Ignore-case exact match on member names or numbers, so "3" also parses; XmlEnum
            // names such as "Microsoft-Windows-Deployment" are not recognized here, and a failed
            // parse resets result to default.
            if (!Enum.TryParse(propertyValue, true, out result))
            {
                LogWrapper.Logger.Warn("EnumHelper GetEnumValue, result is UnKnown!");
                return;
            }
        }

        /// <summary>
        /// according propertyName from xpath get result
        /// </summary>
        /// <param name="xPath"></param>
        /// <param name="propertyName"></param>
        /// <param name="result"></param>
        /// <param name="isContains">if value is substring of result</param>
        public static void GetEnumValue(string xPath, string propertyName, out TEnum result, bool isContains)
        {
            result = default(TEnum);
            var propertyValue = string.Empty;
            if (!XPathHelper.GetXPathPropertyValue(xPath, propertyName, out propertyValue))
            {
                LogWrapper.Logger.Warn("EnumHelper GetEnumValue with contain, propertyValue is empty!");
                return;
            }

            // The substring search runs only when exact parsing fails and isContains is true; with
            // isContains false a failed parse leaves default without logging.
            if (!Enum.TryParse(propertyValue, true, out result) && isContains)
            {
                LogWrapper.Logger.Warn("EnumHelper GetEnumValue with contain, result is UnKnown!");
                TryParseWithContains(propertyValue, out result, true);
                return;
            }
        }

        #endregion

        #region TryParse
        /// <summary>
        /// Parse input value to enum if contain
        /// </summary>
        /// <param name="value"></param>
        /// <param name="result"></param>
        /// <param name="ignoreCase"></param>
        /// <returns></returns>
        public static bool TryParseWithContains(string value, out TEnum result, bool ignoreCase)
        {
            result = default(TEnum);
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            try
            {
                // Hyphens are dropped first so hyphenated XML names can contain member names, e.g.
                // ComponentType "Microsoft-Windows-Shell-Setup" becomes
                // "MicrosoftWindowsShellSetup", whose lowercase form contains "shellsetup", giving
                // ShellSetup.
                var sValue = value.Replace("-", string.Empty);
                // Members are tried in declaration order and the first one whose name appears in
                // the text wins, so a shorter name declared earlier can shadow a longer one.
                foreach (var item in Enum.GetValues(typeof(TEnum)))
                {
                    if (ignoreCase && sValue.ToLower().Contains(item.ToString().ToLower()))
                    {
                        result = (TEnum)item;
                    }
                    else
                    {
                        if (sValue.Contains(item.ToString()))
                        {
                            result = (TEnum)item;
                        }
                    }

                    // Stops once result differs from default; a matching member whose value equals
                    // default cannot stop the loop.
                    if (!Equals(default(TEnum), result))
                    {
                        break;
                    }
                }

                // True whenever no exception occurs, even when no member matched and result is
                // still default.
                LogWrapper.Logger.Info("EnumHelper TryParseWithContains, return true!");
                return true;
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("EnumHelper TryParseWithContains error, message is " + e.Message);
                return false;
            }
        }
        #endregion

        #region GetValue

        /// <summary>
        /// according type of obj get enum value
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static TEnum GetEnumValue(object obj)
        {
            TEnum result = default(TEnum);

            // Null gives default without inspecting any type.
            if (obj == null)
            {
                LogWrapper.Logger.Warn("EnumHelper GetEnumValue for obj, obj is null!");
                return result;
            }

            var type = obj.GetType();
            try
            {
                // Generic types use their first type argument's name, e.g.
                // List<RunSynchronousCommand> gives "RunSynchronousCommand"; this overload's parse
                // is case-sensitive and has no substring fallback.
                if (Enum.TryParse(type.IsGenericType ? type.GenericTypeArguments[0].Name : type.Name, out result))
                {
                    return result;
                }

                LogWrapper.Logger.Warn("EnumHelper GetEnumValue for obj, result is UnKnown!");
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("EnumHelper GetEnumValue error for obj, message is " + e.Message);
                result = default(TEnum);
            }

            return result;
        }

        /// <summary>
        /// according type of obj get enum value 
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="isContains">if type is substring of result</param>
        /// <returns></returns>
        public static TEnum GetEnumValue(object obj, bool isContains)
        {
            TEnum result = default(TEnum);

            if (obj == null)
            {
                LogWrapper.Logger.Warn("EnumHelper GetEnumValue for obj and contain, obj is null!");
                return result;
            }

            var type = obj.GetType();
            try
            {
                var sType = type.IsGenericType ? type.GenericTypeArguments[0].Name : type.Name;
                // Case-insensitive here; for NodeType, "RunSynchronousCommand" fails exactly, then
                // the fallback finds "runsynchronous" in "runsynchronouscommand" and yields
                // RunSynchronous.
                if (!Enum.TryParse(sType, true, out result) && isContains)
                {
                    LogWrapper.Logger.Warn("EnumHelper GetEnumValue for obj and contain, result is UnKnown!");
                    TryParseWithContains(sType, out result, true);
                }
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("EnumHelper GetEnumValue error for obj and contain, message is " + e.Message);
                result = default(TEnum);
            }

            return result;
        }
        #endregion
    }
}
