/*
 * Converts objects to and from JSON with DataContractJsonSerializer, working through byte arrays
 * and files. The file helpers wrap the byte-level methods and turn any exception into false or
 * default(T) instead of letting it propagate.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;

namespace Revit2019.Util
{
    public class JsonUtil
    {
        /// <summary>
        /// Json 序列化
        /// </summary>
        public static byte[] JsonSerialize<T>(T obj)
        {
            // Uses the runtime type of obj, not T, so a null obj throws here; SaveObjectToFile
            // reports that as false.
            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(obj.GetType());
            MemoryStream stream = new MemoryStream();
            jsonSerializer.WriteObject(stream, obj);
            byte[] dataBytes = stream.ToArray();
            return dataBytes;
        }

        /// <summary>
        /// Json反序列化器
        /// </summary>
        public static T Deserialize<T>(byte[] json)
        {
            // An instance is built only to obtain its type, so T needs a public parameterless
            // constructor.
            T obj = Activator.CreateInstance<T>();
            MemoryStream ms = new MemoryStream(json);
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            obj = (T)serializer.ReadObject(ms);
            ms.Close();
            return obj;
        }

        /// <summary>
        /// 保存为Json
        /// </summary>
        /// <typeparam name="T">泛型类型</typeparam>
        /// <param name="obj">要序列化的对象</param>
        /// <param name="filePath">保存文件路径</param>
        /// <returns>成功返回: true, 失败返回:false</returns>

        public static bool SaveObjectToFile<T>(T obj, string filePath)
        {
            try
            {
                File.WriteAllBytes(filePath, JsonSerialize<T>(obj));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 读取json文件内容
        /// </summary>
        /// <typeparam name="T">要序列化的类型</typeparam>
        /// <param name="filePath">Json文件全路径</param>
        /// <returns></returns>
        public static T ReadJsonFile<T>(string filePath)
        {
            T readObject;
            try
            {
                // A missing file, malformed JSON or a type without a parameterless constructor all
                // end in default(T), which is null for a reference type.
                readObject = Deserialize<T>(File.ReadAllBytes(filePath));
            }
            catch (Exception)
            {
                return default(T);
            }
            return readObject;
        }

    }
}
