/*
 * Holds a value of type T only as AES ciphertext of its XML form, and that ciphertext is the one
 * member written by data-contract serialization.
 */
using System.Runtime.Serialization;

using EvleTo.Serialization;

namespace EvleTo.Security
{
    [DataContract]
    public class SecureData<T>
    {
        [DataMember]
        public string CipherData { get; set; }
        /// <summary>
        /// Password and Salt are not serialized, so after deserialization they must be set again
        /// before Data is read, or GetData used instead.
        /// </summary>
        public string Password { get; set; }
        public string Salt { get; set; }

        /// <summary>
        /// Each get decrypts and deserializes anew; a set needs Password and Salt assigned first.
        /// </summary>
        public T Data
        {
            get
            {
                return AES.Decrypt(CipherData, Password, Salt).DeserializeXml<T>();
            }

            set
            {
                CipherData = AES.Encrypt(value.SerializeXml(), Password, Salt);
            }
        }

        public T GetData(string password, string salt)
        {
            return AES.Decrypt(CipherData, password, salt).DeserializeXml<T>();
        }

        public void SetData(T data, string password, string salt)
        {
            CipherData = AES.Encrypt(data.SerializeXml(), password, salt);
        }
    }
}
