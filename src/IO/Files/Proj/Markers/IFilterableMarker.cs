using System.Collections.Generic;
using LANTAVEX.IO.Streams;

namespace LANTAVEX.IO.Files.Proj.Markers
{

    /// <summary>
    /// Предоставляет набор методов для фильтрации исходного набора данных.
    /// </summary>

    public interface IFilterableMarker : IMarker
    {

        /// <summary>
        /// Производит фильтрацию набора данных. Набор данных должен быть предварительно отсортирован по X
        /// </summary>
        /// <param name="markers">Исходный набор данных.</param>
        /// <returns>Отфильтрованный набор данных.</returns>
        IList<Point<decimal, object>> Filter(IList<Point<decimal, object>> markers);
    }
}
