/*
 * Copies property values between objects of different types by matching public property names,
 * optionally ignoring case, and lists an object's property values as text. For a copy,
 * GetPropertyMap builds a name-to-PropertyInfo map for the source type and for the target type.
 * The copy then walks the target map and assigns each matching non-indexer property that accepts
 * the source value. The list overloads run the single-object copy for each element, and the
 * overloads without ignoreCase pass false.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;

namespace dormetro.tds.Common.Util
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// Chooses how GetPropertyMap writes its keys. Lower is what lets TransObject match names
        /// that differ only in case.
        /// </summary>
        public enum PropertyNameCase
        {
            /// <summary>
            /// 普通状态
            /// </summary>
            Normal,
            /// <summary>
            /// 大写状态
            /// </summary>
            Upper,

            /// <summary>
            /// 小写状态
            /// </summary>
            Lower

        }

        /// <summary>
        /// Produces one "Name:value" line for each public property that is not an indexer. A null
        /// obj yields a single fixed line instead of an exception. A getter that throws propagates,
        /// wrapped in TargetInvocationException.
        /// </summary>
        public static string GetAllPropertyInfo(object obj)
        {
            StringBuilder sb = new StringBuilder();

            if (obj == null)
            {
                sb.AppendLine("对象不能为NULL");
            }
            else
            {
                PropertyInfo[] proArr = obj.GetType().GetProperties();

                foreach (PropertyInfo pro in proArr)
                {
                    //索引器不输出
                    if (pro.GetIndexParameters().Length == 0)
                    {
                        // String concatenation turns a null value into an empty string, so a
                        // property whose value is null prints as "Name:".
                        sb.AppendLine(pro.Name + ":" + pro.GetValue(obj, null));
                    }
                }
            }

            return sb.ToString();
        }

        public static Dictionary<string, PropertyInfo> GetPropertyMap(Type objType)
        {
            return GetPropertyMap(objType, PropertyNameCase.Normal);
        }

        /// <summary>
        /// The keys come from GetProperties, so only public properties are included. Two names that
        /// become equal after conversion, such as Id and ID under Lower, make Add throw
        /// ArgumentException.
        /// </summary>
        public static Dictionary<string, PropertyInfo> GetPropertyMap(Type objType, PropertyNameCase caseType)
        {
            Dictionary<string, PropertyInfo> ProMap = new Dictionary<string, PropertyInfo>();
            PropertyInfo[] proArr = objType.GetProperties();
            foreach (PropertyInfo pro in proArr)
            {
                if (caseType == PropertyNameCase.Lower)
                {
                    ProMap.Add(pro.Name.ToLower(), pro);
                }
                else if (caseType == PropertyNameCase.Upper)
                {
                    ProMap.Add(pro.Name.ToUpper(), pro);
                }
                else
                {
                    ProMap.Add(pro.Name, pro);
                }
            }
            return ProMap;
        }


        /// <summary>
        /// 对象转换
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="U"></typeparam>
        /// <param name="objList"></param>
        /// <returns></returns>
        public static List<T> TransObject<T, U>(List<U> objList) where T : new()
        {
            return TransObject<T, U>(objList, false);
        }

        /// <summary>
        /// 对象转换
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="U"></typeparam>
        /// <param name="objList"></param>
        /// <param name="ignoreCase"></param>
        /// <returns></returns>
        public static List<T> TransObject<T, U>(List<U> objList, bool ignoreCase) where T : new()
        {
            // A null list throws at the foreach, while a null element yields a new T with default
            // values. Both property maps are rebuilt for every element.
            List<T> resultList = new List<T>();
            foreach (U tmp in objList)
            {
                resultList.Add(TransObject<T, U>(tmp, ignoreCase));
            }
            return resultList;
        }


        /// <summary>
        /// 对象转换
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="U"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T TransObject<T, U>(U obj) where T : new()
        {
            return TransObject<T, U>(obj, false);
        }

        /// <summary>
        /// 对象转换
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="U"></typeparam>
        /// <param name="obj"></param>
        /// <param name="ignoreCase"></param>
        /// <returns></returns>
        public static T TransObject<T, U>(U obj, bool ignoreCase) where T : new()
        {
            // T is created before the null check, so a null obj produces a fresh T rather than
            // null.
            T result = new T();
            if (obj != null)
            {
                PropertyInfo proFrom = null;
                Dictionary<string, PropertyInfo> fromMap = null;
                Dictionary<string, PropertyInfo> toMap = null;

                if (ignoreCase)
                {
                    fromMap = GetPropertyMap(typeof(U), PropertyNameCase.Lower);
                    toMap = GetPropertyMap(typeof(T), PropertyNameCase.Lower);
                }
                else
                {
                    fromMap = GetPropertyMap(typeof(U), PropertyNameCase.Normal);
                    toMap = GetPropertyMap(typeof(T), PropertyNameCase.Normal);
                }

                // Because the loop iterates the target map, properties that only the source has
                // are ignored. Target properties with no source match keep their initial values.
                foreach (var prop in toMap)
                {
                    //索引器不复制
                    if (fromMap.ContainsKey(prop.Key) && prop.Value.GetIndexParameters().Length == 0 && fromMap[prop.Key].GetIndexParameters().Length == 0)
                    {
                        proFrom = fromMap[prop.Key];
                        try
                        {
                            // Values are assigned as they are, so reference-type property values
                            // end up shared between the source and the result. A missing setter or
                            // getter, or a value of the wrong type, raises ArgumentException,
                            // which the catch skips: a string Age on the source leaves an int Age
                            // on the target at 0. Exceptions thrown inside a getter or setter
                            // arrive as TargetInvocationException and are not caught.
                            prop.Value.SetValue(result, proFrom.GetValue(obj, null), null);
                        }
                        catch (ArgumentException)
                        {
                            //只读或类型不同的属性不复制
                        }
                    }
                }
            }
            return result;
        }
    }
}
