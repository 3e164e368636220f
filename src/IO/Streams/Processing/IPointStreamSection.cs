using LANTAVEX.DataTypes;

namespace LANTAVEX.IO.Streams.Processing
{
    /// <summary>
    /// Part of a stream described by an inclusive index range and its X range.
    /// </summary>
    public interface IPointStreamSection
    {
        /// <summary>
        /// Минимальный индекс потока, включенный в описание данной секции
        /// </summary>
        long MinIndex
        {
            get;
        }
        /// <summary>
        /// Максимальный индекс потока, включенный в описание данной секции
        /// </summary>
        long MaxIndex
        {
            get;
        }
        /// <summary>
        /// Минимальное значение по оси X для данной секции
        /// </summary>
        decimal XMin
        {
            get;
        }
        /// <summary>
        /// Максимальное значение по оси X для данной секции
        /// </summary>
        decimal XMax
        {
            get;
        }

    }
}
