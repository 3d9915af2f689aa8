/*
 * Loads config.json, resolved through the current request's MapPath, into a JObject and offers
 * typed lookups by top-level key. Because noCache is set to true, every read of Items re-reads and
 * re-parses the file, so each GetValue, GetString, GetInt or GetStringList call does its own file
 * I/O; _Items only keeps the latest parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using Newtonsoft.Json.Linq;

namespace PC
{
    public static class Config
    {

        private static JObject _Items;

        private static JObject BuildItems()
        {
            // A relative path given to MapPath is resolved against the current request's folder,
            // and HttpContext.Current exists only while a request is being served.
            string data = File.ReadAllText(HttpContext.Current.Server.MapPath("config.json"));
            return JObject.Parse(data);
        }

        /// <summary>
        /// 获取完整配置信息
        /// 无缓存，每次获取时均解析一次
        /// </summary>
        /// <returns></returns>
        public static JObject Items
        {
            get
            {
                // With noCache true this branch is always taken; the null check only decides
                // caching if noCache is set to false.
                if (noCache || _Items == null)
                {
                    _Items = BuildItems();
                }
                return _Items;
            }
        }

        /// <summary>
        /// 根据Key从配置信息中获取对应数据
        /// 并转化为T格式（由用户指定）
        /// </summary>
        /// <typeparam name="T">返回的数据类型</typeparam>
        /// <param name="key">config.json中的Key</param>
        /// <returns></returns>
        public static T GetValue<T>(string key)
        {
            return Items[key].Value<T>();
        }

        /// <summary>
        /// 根据Key从配置信息中获取对应数据
        /// 数据为以","分割的多个值，例如白名单列表
        /// </summary>
        /// <param name="key">config.json中的Key</param>
        /// <returns>得到的值列表</returns>
        public static string[] GetStringList(string key)
        {
            // Enumerates the children of the key's value, so it expects a JSON array such as
            // ["a","b"], which gives {"a","b"}.
            return (from x in Items[key] select x.Value<string>()).ToArray();
        }

        /// <summary>
        /// 根据Key从配置信息中获取对应数据
        /// 数据类型为字符串
        /// </summary>
        /// <param name="key">config.json中的Key</param>
        /// <returns></returns>
        public static string GetString(string key)
        {
            return GetValue<string>(key);
        }

        /// <summary>
        /// 根据Key从配置信息中获取对应数据
        /// 数据类型为整型
        /// </summary>
        /// <param name="key">config.json中的Key</param>
        /// <returns></returns>
        public static int GetInt(string key)
        {
            return GetValue<int>(key);
        }
        private static Boolean noCache = true;

    }
}
