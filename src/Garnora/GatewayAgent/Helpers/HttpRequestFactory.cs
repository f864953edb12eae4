using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Microsoft.AspNetCore.Http;

namespace Garnora.GatewayAgent.Helpers
{
    public static class HttpRequestFactory
    {
        public static async Task<SerializableHttpRequest> CreateSerializableRequest(HttpRequest request)
        {
            SerializableHttpRequest newReq = new SerializableHttpRequest();

            newReq.ContentType = request.ContentType;
            newReq.ContentLength = request.ContentLength;
            newReq.HttpMethod = request.Method;
            newReq.Path = request.Path.ToString();
            newReq.Protocol = request.Protocol;
            newReq.Host = request.Host.Value;

            foreach (var header in request.Headers)
            {
                newReq.Headers.Add(header.Key, header.Value);
            }


            foreach (var param in request.Query)
            {
                newReq.Params.Add(param.Key, request.Query[param.Key]);
            }
            if (request.ContentType != null && request.ContentType.Contains("multipart/form-data"))
            {
                var formCollection = request.Form;

                foreach (var key in formCollection.Keys)
                {
                    newReq.FormData.Keys.Add(new HttpFormContentKey(key, formCollection[key]));
                }

                foreach (var file in formCollection.Files)
                {
                    using (var fileStream = new MemoryStream())
                    {
                        file.CopyTo(fileStream);

                        string base64Content = Convert.ToBase64String(fileStream.ToArray());

                        string contentType = file.ContentType;
                        string fileName = file.FileName;

                        HttpFormContentFile contentFile = new HttpFormContentFile(contentType, fileName, base64Content);
                        newReq.FormData.Files.Add(contentFile);
                    }
                }
            }
            else if(request.ContentType != null && request.ContentType.Contains("application/json")) {
                newReq.FormData = null;

                using (var reader = new StreamReader(request.Body)) {
                    newReq.Body = await reader.ReadToEndAsync();
                }
            }else
            {
                return null;
            }

            return newReq;
        }

    }

    public class HttpForm {
        public HttpForm() {
            Keys = new List<HttpFormContentKey>();
            Files = new List<HttpFormContentFile>();
        }

        public List<HttpFormContentKey> Keys {get;set;}
        public List<HttpFormContentFile> Files { get; set;}
    }

    public class HttpFormContentKey
    {
        public HttpFormContentKey(string Key, string Value)
        {
            this.Key = Key;
            this.Value = Value;
        }

        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class HttpFormContentFile
    {
        public HttpFormContentFile(string ContentType, string Filename, string Content)
        {
            this.ContentType = ContentType;
            this.Filename = Filename;
            this.Content = Content;
        }

        public string ContentType { get; set; }
        public string Filename { get; set; }
        public string Content { get; set; }
    }

    public class SerializableHttpRequest
    {
        public SerializableHttpRequest() {
            FormData = new HttpForm();
            Headers = new Dictionary<string, string>();
            Params = new Dictionary<string, string>();
        }

        public string? HttpMethod { get; set; }
        public string? ContentType { get; set; }
        public long? ContentLength { get; set; }
        public string? Path { get; set; }
        public string? Protocol { get; set; }
        public string? Host { get; set; }
        public Dictionary<string, string> Headers { get; set; }
        public Dictionary<string, string> Params { get; set; }
        public HttpForm? FormData { get; set; }
        public string? Body { get; set; }
    }
}
