// Stand-in for the Jalrinix.AbpExtensions.EpPlus package (not available here): writes and reads .xlsx files in the "StandIns:ExcelFolder" folder with EPPlus.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using OfficeOpenXml;
using Volo.Abp;
using Volo.Abp.DependencyInjection;

namespace Jalrinix.AbpExtensions.EpPlus
{
    public class FileDto
    {
        public string FileName { get; set; }

        public string FileType { get; set; }

        /// <summary>Full path of the written file.</summary>
        public string FilePath { get; set; }
    }

    public interface IEpPlusExcelExporter
    {
        /// <summary>Writes the items as one sheet: a header row of the titles in dictionary order, then one row per item.</summary>
        FileDto ExportToFile<T>(string fileName, string sheetName, List<T> items, IDictionary<string, string> propertyToTitle);
    }

    public interface IFileExtensionService
    {
        /// <summary>Reads a file of the Excel folder back into objects, matching columns by the titles in the header row.</summary>
        Task<List<T>> LoadFromExcel<T>(string fileName, IDictionary<string, string> propertyToTitle, int headerRow = 1, int startColumn = 1);
    }

    public class StandInEpPlusExcelExporter : IEpPlusExcelExporter, ITransientDependency
    {
        private readonly IConfiguration _configuration;

        public StandInEpPlusExcelExporter(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public FileDto ExportToFile<T>(string fileName, string sheetName, List<T> items, IDictionary<string, string> propertyToTitle)
        {
            var path = ExcelFolder.PathOf(_configuration, fileName);
            var properties = propertyToTitle.Keys.Select(x => typeof(T).GetProperty(x)).ToList();
            using (var package = new ExcelPackage())
            {
                var sheet = package.Workbook.Worksheets.Add(sheetName);
                var column = 1;
                foreach (var title in propertyToTitle.Values)
                {
                    sheet.Cells[1, column++].Value = title;
                }
                var row = 2;
                foreach (var item in items)
                {
                    for (var i = 0; i < properties.Count; i++)
                    {
                        // A mapped name that the type lacks leaves its column empty.
                        sheet.Cells[row, i + 1].Value = ToText(properties[i]?.GetValue(item));
                    }
                    row++;
                }
                package.SaveAs(new FileInfo(path));
            }
            return new FileDto
            {
                FileName = Path.GetFileName(path),
                FileType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                FilePath = path
            };
        }

        private static string ToText(object value)
        {
            return value is DateTime time
                ? time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public class StandInFileExtensionService : IFileExtensionService, ITransientDependency
    {
        private readonly IConfiguration _configuration;

        public StandInFileExtensionService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public Task<List<T>> LoadFromExcel<T>(string fileName, IDictionary<string, string> propertyToTitle, int headerRow = 1, int startColumn = 1)
        {
            var path = ExcelFolder.PathOf(_configuration, fileName);
            if (!File.Exists(path))
            {
                throw new UserFriendlyException($"文件不存在：{Path.GetFileName(path)}");
            }
            var result = new List<T>();
            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                // EPPlus 4.5 counts worksheets from 0 on .NET; First() avoids depending on that.
                var sheet = package.Workbook.Worksheets.First();
                if (sheet.Dimension == null)
                {
                    return Task.FromResult(result);
                }
                var lastRow = sheet.Dimension.End.Row;
                var lastColumn = sheet.Dimension.End.Column;
                var columns = new Dictionary<System.Reflection.PropertyInfo, int>();
                foreach (var pair in propertyToTitle)
                {
                    var property = typeof(T).GetProperty(pair.Key);
                    for (var column = startColumn; column <= lastColumn; column++)
                    {
                        if (property != null && CellText(sheet, headerRow, column) == pair.Value)
                        {
                            columns[property] = column;
                            break;
                        }
                    }
                }
                for (var row = headerRow + 1; row <= lastRow; row++)
                {
                    if (columns.Values.All(column => string.IsNullOrEmpty(CellText(sheet, row, column))))
                    {
                        continue;
                    }
                    var item = Activator.CreateInstance<T>();
                    foreach (var pair in columns)
                    {
                        pair.Key.SetValue(item, FromText(CellText(sheet, row, pair.Value), pair.Key.PropertyType));
                    }
                    result.Add(item);
                }
            }
            return Task.FromResult(result);
        }

        private static string CellText(ExcelWorksheet sheet, int row, int column)
        {
            return Convert.ToString(sheet.Cells[row, column].Value, CultureInfo.InvariantCulture)?.Trim();
        }

        private static object FromText(string text, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (string.IsNullOrEmpty(text))
            {
                return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            }
            var target = underlying ?? type;
            return target == typeof(string) ? text : TypeDescriptor.GetConverter(target).ConvertFromInvariantString(text);
        }
    }

    internal static class ExcelFolder
    {
        /// <summary>The file's path in the configured folder (created when missing); only the file name part of the given name is used.</summary>
        public static string PathOf(IConfiguration configuration, string fileName)
        {
            var folder = configuration["StandIns:ExcelFolder"];
            folder = Path.GetFullPath(string.IsNullOrWhiteSpace(folder) ? "excel" : folder, Directory.GetCurrentDirectory());
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, Path.GetFileName(fileName));
        }
    }
}
