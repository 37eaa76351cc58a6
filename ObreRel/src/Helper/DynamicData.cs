/*
 * Parses a JSON response string, copies its status fields into string properties, and exposes Data
 * as either an object (List) or an array (ListArr), with its size in Count.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;

namespace ObreRel.Helper
{
    class DynamicData
    {
        public JObject JsonData;
        public string Success { set; get; }
        public string Code { set; get; }

        public string EnglishMessage { set; get; }
        public string ArabicMessage { set; get; }

        public string ServiceName { set; get; }
        public JObject List { set; get; }
        public JArray ListArr { set; get; }
        public int Count { set; get; }
        public DynamicData(string JsonDataStr)
        {
            try
            { 
            JsonData = JObject.Parse(JsonDataStr);
            Success = JsonData.SelectToken("Success").ToString();
            Code = JsonData.SelectToken("Code").ToString();
            EnglishMessage = JsonData.SelectToken("EnglishMessage").ToString();
            ArabicMessage = JsonData.SelectToken("ArabicMessage").ToString();
            ServiceName = JsonData.SelectToken("ServiceName").ToString();
            var str = JsonData.SelectToken("Data").ToString();
            // When Data renders as an empty string, Count is 0 and List and ListArr both stay
            // null.
            if (string.IsNullOrEmpty(str))
            {
                Count = 0;
            }
            else
             if(!(JsonData["Data"] is JArray))
            {
                    // Non-array Data is reparsed from its text, so it must be an object:
                    // {"a":1,"b":2} gives Count 2; other non-empty values make Parse throw.
                    List = JObject.Parse(JsonData.SelectToken("Data").ToString());
                Count = List.Count;
                }
                else
            {
                    ListArr = (JArray)JsonData["Data"];
                Count = ListArr.Count;
                }
            
            }
            catch (Exception ex)
            {
                // Any failure, including a missing field whose null token is converted with
                // ToString, is rethrown as a plain Exception with the original as InnerException.
                throw new Exception(ex.Message, ex);
            }

        }

    }

    
}
