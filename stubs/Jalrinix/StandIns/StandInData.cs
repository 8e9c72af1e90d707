// Stand-in data source for the other services' stand-ins: reads one section of stubs/services.json afresh on each call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Configuration;
using Volo.Abp.DependencyInjection;

namespace Jalrinix.StandIns
{
    /// <summary>
    /// Loads a named top-level array of the data file ("StandIns:DataFile", default stubs/services.json)
    /// into typed records; a relative path not found under the current directory is looked for in
    /// its parent folders.
    /// </summary>
    public class StandInData : ITransientDependency
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            Converters = { new JsonStringEnumConverter() }
        };

        private readonly IConfiguration _configuration;

        public StandInData(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public List<T> GetList<T>(string section)
        {
            using (var document = JsonDocument.Parse(File.ReadAllText(FindFile()), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
            {
                foreach (var property in document.RootElement.EnumerateObject())
                {
                    if (string.Equals(property.Name, section, StringComparison.OrdinalIgnoreCase))
                    {
                        return property.Value.Deserialize<List<T>>(JsonOptions) ?? new List<T>();
                    }
                }
            }
            return new List<T>();
        }

        private string FindFile()
        {
            var path = _configuration["StandIns:DataFile"];
            if (string.IsNullOrWhiteSpace(path))
            {
                path = Path.Combine("stubs", "services.json");
            }
            if (Path.IsPathRooted(path))
            {
                return path;
            }
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    var candidate = Path.Combine(dir.FullName, path);
                    if (File.Exists(candidate))
                    {
                        return candidate;
                    }
                }
            }
            throw new FileNotFoundException($"Stand-in data file '{path}' was not found from '{Directory.GetCurrentDirectory()}' or its parent folders.");
        }
    }
}
