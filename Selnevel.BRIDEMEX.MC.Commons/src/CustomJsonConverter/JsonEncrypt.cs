/*
 * Holds a JSON text and hides the values of every property whose name starts with "_", including
 * in nested objects, arrays and string values that themselves parse as JSON. CanParse must succeed
 * first: it stores the parsed tree in content, which every other instance method uses and which
 * stays null until then. Encrypt overwrites each hidden value with a replacement string and
 * returns the tree serialized. MergeContent goes the other way: it gathers the hidden values of a
 * previous JSON text by path and, where the current tree still holds the mask, restores the
 * previous value. Both methods change the tree in place, so GetContent afterwards returns the
 * changed tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter
{
    public class JsonEncrypt
    {
        /// <summary>
        /// Mask put in place of hidden values. GetSecureInput treats a value equal to this constant
        /// as unchanged, and a value that merely contains its first character as a partial mask.
        /// </summary>
        public const string SecureInput = "龘龘龘龘龘龘龘";
        /// <summary>
        /// Parsed tree set by CanParse; Encrypt and MergeContent modify it in place.
        /// </summary>
        private Newtonsoft.Json.Linq.JToken content;

        private readonly string input_str;

        public JsonEncrypt(string input)
        {
            input_str = input;
        }
        public JToken GetContent()
        {
            return content;
        }
        /// <summary>
        /// On a parse error it returns false and leaves content as it was.
        /// </summary>
        public bool CanParse()
        {
            try
            {
                content = JToken.Parse(input_str);
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// True if any property anywhere in the tree has a name starting with "_", including
        /// properties inside JSON held in string values.
        /// </summary>
        public bool NeedEncrypt()
        {
            return NeedEncrypt(content);
        }

        public string Encrypt()
        {
            return Encrypt(content, SecureInput);
        }
        public string Encrypt(string replace)
        {
            return Encrypt(content, replace);
        }
        /// <summary>
        /// input is the earlier JSON text whose hidden values can be restored. keepPrev decides
        /// what happens to a value that contains the mask character but is not the whole mask.
        /// </summary>
        public string MergeContent(string input, bool keepPrev = false)
        {
            var prevInfo = GetEncryptInfo(input);
            return MergeContent(content, string.Empty, prevInfo, keepPrev);
        }
        /// <summary>
        /// Picks the value to store for one hidden property. Input equal to SecureInput with prev
        /// "abc" returns "abc", or "" when prev is null. Input "newpass", with no mask character,
        /// is returned as it is. Input that contains the mask character but differs from
        /// SecureInput returns prev (or "") when keepPrev is true, and null otherwise. Null input
        /// returns "".
        /// </summary>
        public static string GetSecureInput(string input, string prev = null, bool keepPrev = false)
        {
            if (input == null)
            {
                return string.Empty;
            }
            if (input == SecureInput)
            {
                return prev ?? string.Empty;
            }
            if (!input.Contains(SecureInput[0]))
            {
                return input;
            }
            return keepPrev ? (prev ?? string.Empty) : null;
        }
       #region private methods
        /// <summary>
        /// Decides whether a string holds JSON worth descending into. Bare numbers are rejected, so
        /// a string value such as "42" stays plain text and is never treated as a nested tree.
        /// </summary>
        private bool CanPrase(string content, out JToken token)
        {
            try
            {
                token = JToken.Parse(content);
                if (token.Type == JTokenType.Integer || token.Type == JTokenType.Float)
                {
                    token = null;
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                token = null;
                return false;
            }
        }
        private bool NeedEncrypt(JToken jtoken)
        {
            // The checks run in this order: the token itself if it is a property, then its direct
            // child properties, then a recursive check of its values.
            if (jtoken.Type == JTokenType.Property && ((JProperty)jtoken).Name.StartsWith("_"))
            {
                return true;
            }

            if (jtoken.OfType<JProperty>().Any(child => child.Name.StartsWith("_")))
            {
                return true;
            }

            if (jtoken.Values().Any(NeedEncrypt))
            {
                return true;
            }
            JToken contentToken;
            // String values that parse as JSON are searched too, so {"a":"{\"_p\":1}"} counts as
            // needing masking.
            if (jtoken.Type == JTokenType.String)
            {
                if (CanPrase(((JValue)jtoken).Value.ToString(), out contentToken))
                {
                    return NeedEncrypt(contentToken);
                }
            }
            return false;
        }
        /// <summary>
        /// Walks the tree the same way NeedEncrypt does, but assigns replace to every underscore
        /// property instead of reporting it.
        /// </summary>
        private string Encrypt(JToken content, string replace)
        {
            if (content.Type == JTokenType.Property && ((JProperty)content).Name.StartsWith("_"))
            {
                ((JProperty)content).Value = replace;
            }
            foreach (var child in content.OfType<JProperty>())
            {
                if (child.Name.StartsWith("_"))
                {
                    content[child.Name] = replace;
                }
            }
            if (content.HasValues)
            {
                // ToList takes a snapshot of the values before recursing, because the recursive
                // calls assign to properties during the walk.
                content.Values().ToList().ForEach(val => Encrypt(val, replace));
            }
            JToken contentToken;

            if (content.Type == JTokenType.String)
            {
                // Nested JSON inside a string is masked as its own tree and written back as its
                // serialized text, so the value stays a string that holds JSON.
                if (CanPrase(((JValue)content).Value.ToString(), out contentToken))
                {
                    ((JValue)content).Value = Encrypt(contentToken, replace);
                }
            }
            // Only the top-level call and the nested-string case use this return value; the
            // recursive calls over Values ignore it.
            return JsonConvert.SerializeObject(content);
        }
        /// <summary>
        /// Returns a map from path key to earlier value. Input that does not parse, or that is a
        /// bare number, gives an empty map.
        /// </summary>
        private Dictionary<string, string> GetEncryptInfo(string input)
        {
            JToken inputToken;

            var prevInfo = new Dictionary<string, string>();
            if (CanPrase(input, out inputToken))
            {
                GetEncryptInfo(inputToken, string.Empty, prevInfo);
            }
            return prevInfo;
        }
        /// <summary>
        /// Uses the same walk as MergeContent and builds keys the same way, by appending each
        /// token's Path to the running path. Keys made here therefore match MergeContent's lookups
        /// when both trees have the same shape.
        /// </summary>
        private void GetEncryptInfo(JToken inputToken, string path, Dictionary<string, string> contents)
        {
            if (inputToken.Type == JTokenType.Property && ((JProperty)inputToken).Name.StartsWith("_"))
            {
                contents.Add(path, ((JProperty)inputToken).Value.ToString());
            }
            foreach (var child in inputToken.OfType<JProperty>())
            {
                if (child.Name.StartsWith("_"))
                {
                    contents.Add(path + inputToken[child.Name].Path, inputToken[child.Name].ToString());
                }
            }
            if (inputToken.HasValues)
            {
                inputToken.Values().ToList().ForEach(val => GetEncryptInfo(val, path + val.Path, contents));
            }
            JToken contentToken;

            if (inputToken.Type == JTokenType.String)
            {
                if (CanPrase(((JValue)inputToken).Value.ToString(), out contentToken))
                {
                    GetEncryptInfo(contentToken, path + contentToken.Path, contents);
                }
            }
        }
        /// <summary>
        /// A hidden property with no key in prevInfo gets a null prev, so a value still equal to
        /// the mask becomes "".
        /// </summary>
        private string MergeContent(JToken current, string path, Dictionary<string, string> prevInfo,
            bool keepPrev)
        {
            if (current.Type == JTokenType.Property && ((JProperty)current).Name.StartsWith("_"))
            {
                string prev;
                prevInfo.TryGetValue(path, out prev);

                ((JProperty)current).Value = GetSecureInput(
                    ((JProperty)current).Value.ToString(),
                    prev, keepPrev);
            }
            foreach (var child in current.OfType<JProperty>())
            {
                if (child.Name.StartsWith("_"))
                {
                    string prev;
                    prevInfo.TryGetValue(path + current[child.Name].Path, out prev);
                    current[child.Name] = GetSecureInput(
                        current[child.Name].ToString(),
                        prev, keepPrev);
                }
            }
            if (current.HasValues)
            {
                current.Values().ToList().ForEach(val => MergeContent(val, path + val.Path, prevInfo, keepPrev));
            }
            JToken contentToken;
            if (current.Type == JTokenType.String)
            {
                if (CanPrase(((JValue)current).Value.ToString(), out contentToken))
                {
                    ((JValue)current).Value = MergeContent(contentToken, path + contentToken.Path,
                        prevInfo, keepPrev);
                }
            }
            return JsonConvert.SerializeObject(current);
        }

        #endregion
    }
}
