using System.ComponentModel;

namespace LANTAVEX.Processing.Compressing
{
    /// <summary>
    /// Тип сжатия
    /// </summary>
    public enum DeviceDataCompressionTypes : byte
    {
        /// <summary>
        /// Данные без сжатия
        /// </summary>
        [Description("Без сжатия")]
        None = 0,
        /// <summary>
        /// Векторная запись разницы 
        /// </summary>
        [Description("Динамическое целое (векторная запись)")]
        DynamicIntVector = 1,
        /// <summary>
        /// Динамическое целое
        /// </summary>
        [Description("Динамическое целое")]
        DynamicInt = 2
    }
}
