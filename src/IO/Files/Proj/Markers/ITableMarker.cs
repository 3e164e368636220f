using System.Collections.Generic;

namespace LANTAVEX.IO.Files.Proj.Markers
{
    /// <summary>
    /// Предоставляет набор методов для формирования итогового отчета.
    /// </summary>
    public interface ITableMarker : IMarker
    {

        /// <summary>
        /// Возвращает заголовок итоговой таблицы.
        /// </summary>
        IList<string> GetTableHeader();

        /// <summary>
        /// Возвращает значения маркера в бланк итоговой таблицы.
        /// </summary>
        IList<object> GetTableValues();
    }
}
