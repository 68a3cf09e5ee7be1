/*
 * Prepares an HttpWebRequest for one camera brand and model listed in a static table. It sets
 * keep-alive, a user agent, a referer built around Host, an Accept value and three Accept-*
 * headers, then attaches a fresh cookie container holding seven cookies, two of which carry
 * UserName and Password. The static IsSupported decides whether the decorator applies. A caller
 * then sets Host, UserName and Password on an instance before calling PrepareHttpWebRequest,
 * because the referer and the domain of every cookie are built from Host at that moment.
 */
using System.Collections.Generic;

namespace DecoratorImplementations
{

    using RequestDecoratorContract;
    using ResourceStrings;

    internal sealed class DefaultRequestDecorator : RequestDecorator
    {
        /// <summary>
        /// Maps a vendor to the models it accepts; keys and models are compared with ordinary
        /// case-sensitive string equality, so a vendor or model differing only in case is not
        /// supported.
        /// </summary>
        private static readonly Dictionary<string, List<string>> SupportedBrands;

        /// <summary>
        /// Runs once, before the first use of the class, so IsSupported always sees the filled
        /// table.
        /// </summary>
        static DefaultRequestDecorator()
        {
            SupportedBrands = new Dictionary<string, List<string>> {
                { StringTable.Get(4098),
                  new List<string>
                      {
                          StringTable.Get(4108)
                      }
              } };
        }

        public string Host { get; set; }

        /// <summary>
        /// Задает имя пользователя для создания конечной ссылки
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Задает пароль пользователя для создания конечной ссылки
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Подготавливает экземпляр HttpWebRequest для трансляции видео
        /// </summary>
        public System.Net.HttpWebRequest PrepareHttpWebRequest(System.Net.HttpWebRequest webRequest)
        {
            // Headers are set first, then cookies; the new container replaces any cookie container
            // the request already had, and the same request object is returned.
            SetHeaders(webRequest);
            SetAcceptLanguageHeader(webRequest);
            webRequest.CookieContainer = GetCookieContainer();
            return webRequest;
        }

        /// <summary>
        /// Определяет, поддерживается ли камера данного производителя алгоритмом определения рабочей ссылки
        /// </summary>
        public static bool IsSupported(string vendor, string model)
        {
            // The null test comes first because Dictionary.ContainsKey throws
            // ArgumentNullException on a null key; a null model simply yields false unless the
            // list holds null.
            return vendor != null && SupportedBrands.ContainsKey(vendor) && SupportedBrands[vendor].Contains(model);
        }

        /// <summary>
        /// Возвращает контейнер куки для данного домена
        /// </summary>
        private System.Net.CookieContainer GetCookieContainer()
        {
            // The capacity of 7 matches the seven cookies added below, which all share the same
            // path string and use Host as their domain.
            var cookieContainer = new System.Net.CookieContainer(7);
            cookieContainer.Add(
                new System.Net.Cookie(
                    StringTable.Get(3886), 
                    StringTable.Get(3110), 
                    StringTable.Get(3168), 
                    Host));
            cookieContainer.Add(
                new System.Net.Cookie(
                    StringTable.Get(3912), 
                    string.Empty, 
                    StringTable.Get(3168), 
                    Host));
            cookieContainer.Add(
                new System.Net.Cookie(
                    StringTable.Get(3940), 
                    string.Empty, 
                    StringTable.Get(3168), 
                    Host));
            // The user name and the password travel as cookie values, in addition to any
            // credentials the caller puts on the request.
            cookieContainer.Add(
                new System.Net.Cookie(
                    StringTable.Get(3968), 
                    UserName, 
                    StringTable.Get(3168), 
                    Host));
            cookieContainer.Add(
                new System.Net.Cookie(
                    StringTable.Get(3982), 
                    Password, 
                    StringTable.Get(3168), 
                    Host));
            cookieContainer.Add(
                new System.Net.Cookie(
                    StringTable.Get(3996), 
                    StringTable.Get(3110), 
                    StringTable.Get(3168), 
                    Host));
            cookieContainer.Add(
                new System.Net.Cookie(
                    StringTable.Get(4016), 
                    StringTable.Get(4038), 
                    StringTable.Get(3168), 
                    Host));
            return cookieContainer;
        }

        /// <summary>
        /// Adds three headers, Accept-Encoding, Accept-Language and Accept-Charset, each with its
        /// value from the string table.
        /// </summary>
        private static void SetAcceptLanguageHeader(System.Net.WebRequest request)
        {
            request.Headers.Add(
                System.Net.HttpRequestHeader.AcceptEncoding, 
                StringTable.Get(3174));
            request.Headers.Add(
                System.Net.HttpRequestHeader.AcceptLanguage, 
                StringTable.Get(3212));
            request.Headers.Add(
                System.Net.HttpRequestHeader.AcceptCharset, 
                StringTable.Get(3244));
        }

        /// <summary>
        /// Устанавливает необходимые для работы заголовки в запрос
        /// </summary>
        private void SetHeaders(System.Net.HttpWebRequest request)
        {
            request.KeepAlive = true;
            request.UserAgent = StringTable.Get(3308);
            // The referer is a prefix, the current Host and a suffix concatenated, so it follows
            // Host; a null Host leaves just the prefix and the suffix joined.
            request.Referer = StringTable.Get(4044) + Host + StringTable.Get(4062);
            request.Accept = StringTable.Get(4088);
        }
    }
}
