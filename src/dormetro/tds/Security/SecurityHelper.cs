/*
 * Maps entities, and lists of entities, to new instances. Every string value goes through Encrypt
 * or Decrypt, and other values are copied unchanged. The generic methods create a new T, read each
 * public property of the source by reflection and set the converted value on the copy. The object
 * overloads send only strings down the string path, and the string overloads return their input as
 * is. A null entity gives null, while a null list throws when enumerated.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
namespace dormetro.tds.Security
{
    /// <summary>
    /// 安全处理帮助类
    /// </summary>
    public static class SecurityHelper
    {
        /// <summary>
        /// 加密数据
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="obj">要加密的实体对象</param>
        /// <returns>加密后的实体对象</returns>
        public static T Encrypt<T>(T obj) where T :class, new()
        {
            if (obj == null)
            {
                return null;
            }
            T temobj = new T();
            // typeof(T) is used rather than the runtime type, so properties that exist only on a
            // subclass of T are not copied.
            PropertyInfo[] propertys = typeof(T).GetProperties();
            foreach (PropertyInfo pro in propertys)
            {
                //索引器不加密
                if (pro.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                object value = pro.GetValue(obj, null);//获取实体指定对象的属性值
                object tmpValue = Encrypt(value);//加密
                // PropertyInfo.SetValue needs a setter, so a public read-only property makes this
                // throw.
                pro.SetValue(temobj, tmpValue, null);//设置加密后的属性值
            }
            return temobj;
        }
        /// <summary>
        /// 解密数据
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="obj">实体对象</param>
        /// <returns>解密后的对象</returns>
        public static T Decrypt<T>(T obj) where T : class, new()
        {
            if (obj == null)
            {
                return null;
            }
            T temobj = new T();
            // Same property walk as Encrypt<T>, with Decrypt applied to each value.
            PropertyInfo[] propertys = typeof(T).GetProperties();
            foreach (PropertyInfo pro in propertys)
            {
                //索引器不解密
                if (pro.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                object value = pro.GetValue(obj, null);//获取实体指定对象的属性值
                object tmpValue = Decrypt(value);//解密
                pro.SetValue(temobj, tmpValue, null);//设置解密后的属性值
            }
            return temobj;
        }
        /// <summary>
        /// 加密批量数据
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="objList">实体对象</param>
        /// <returns>加密后的实体对象</returns>
        public static List<T> Encrypt<T>(List<T> objList) where T : class, new() 
        {
            List<T> encryList = new List<T>();
            // Each item becomes a new object, and a null item stays null in the same position.
            foreach (T item in objList)
            {
                encryList.Add(Encrypt<T>(item));
            }
            return encryList;
        }
        /// <summary>
        /// 解密批量数据
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="objList">实体对象</param>
        /// <returns>解密后的实体对象</returns>
        public static List<T> Decrypt<T>(List<T> objList) where T : class, new() 
        {
            // Result has the same length and order as the input list.
            List<T> decipList = new List<T>();
            foreach (T item in objList)
            {
                decipList.Add(Decrypt<T>(item));
            }
            return decipList;
        }
        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public static string Encrypt(string inValue)
        {
            // Returns the same string. The object and entity overloads route every string value
            // through here.
            return inValue;
        }
        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public static string Decrypt(string inValue)
        {
            return inValue;
        }
        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public static object Encrypt(object inValue)
        {
            object outValue = null;
            // Only strings go to Encrypt(string). Numbers, dates, nested objects and null come
            // back as the same reference.
            if (inValue is string)
            {
                outValue = Encrypt(inValue.ToString());
            }
            else
            {
                outValue = inValue;
            }
            return outValue;
        }
        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public static object Decrypt(object inValue)
        {
            object outValue = null;
            if (inValue is string)
            {
                outValue = Decrypt(inValue.ToString());
            }
            else
            {
                outValue = inValue;
            }
            return outValue;
        }
    }
}
