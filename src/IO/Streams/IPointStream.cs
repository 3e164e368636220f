using System;
using LANTAVEX.IO.Streams.Processing;

namespace LANTAVEX.IO.Streams
{
    /// <summary>
    /// Определят методы доступа к абстрактному потоку точек
    /// </summary>
    public interface IPointStream
    {
        /// <summary>
        /// Минимальное значение по оси X
        /// </summary>
        decimal XMin
        {
            // Together with XMax it gives the X range covered by the stream.
            get;
        }
        /// <summary>
        /// Максимальное значение по оси X
        /// </summary>
        decimal XMax
        {
            get;
        }
        /// <summary>
        /// Разница между значениями по оси X
        /// </summary>
        double XRange
        {
            // Given as a double, while XMin and XMax are decimal.
            get;
        }
        /// <summary>
        /// Значение, указывающее, поддерживает ли текущий поток позиционирование
        /// </summary>
        bool CanSeek
        {
            get;
        }
        /// <summary>
        /// Значение, указывающее, поддеживает ли текущий стрим чтение данных как двойных чисел с плавающей запятой
        /// </summary>
        bool IsValueStream
        {
            // ReadValues is only expected to work when this is true.
            get;
        }
        /// <summary>
        /// Записывает точку в поток
        /// </summary>
        /// <param name="x">Значение, которое будет записано по оси X</param>
        /// <param name="y">Объект, который будет записан по оси Y. Тип объекта должен соответствовать типу стрима
        /// </param>
        void Write(decimal x, object y);

        /// <summary>
        /// Длина потока в точках
        /// </summary>
        long Length
        {
            get;
        }

        /// <summary>
        /// Number of breaks in the stream.
        /// </summary>
        long GapsCount
        {
            get;
        }

        /// <summary>
        /// Позиция потока в виде смещения в точках
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Текущий поток не поддерживает позиционирование
        /// </exception>
        long IndexPosition
        {
            get;
            set;
        }
        /// <summary>
        /// Возвращает объявленные в потоке секции
        /// </summary>
        /// <returns>Объявленные в потоке секции</returns>
        IPointStreamSection[] GetSections();
        /// <summary>
        /// Преобразует значение по оси X в смещение в точках
        /// </summary>
        /// <param name="x">Значение по оси X, которое будет преобразовано</param>
        /// <returns>Преобразованное значение</returns>
        long XToIndex(decimal x, Rounding rounding);
        /// <summary>
        /// Производит чтение из потока. Поток сдвигается на указанное количество точек. Возвращаются все прочитанные
        /// точки
        /// </summary>
        /// <param name="length">Количество точек для чтения</param>
        /// <returns>Прочитанные точки</returns>
        Point<decimal, object>[] ReadExact(int length);
        /// <summary>
        /// Производит чтение из потока. В результирующий набор войдут точки с расстояниями по оси X xMin < X  <= xMax
        /// </summary>
        /// <returns>Прочитанные точки</returns>

        Point<decimal, object>[] Read(decimal xMin, Rounding xMinRounding, decimal xMax, Rounding xMaxRounding);

        /// <summary>
        /// Reads the points as numeric values. Use it only when IsValueStream is true.
        /// </summary>
        Point<decimal, double>[] ReadValues(int length);
    }

    /// <summary>
    /// Определяет дополнительные методы доступа к типизированному стриму
    /// </summary>
    /// <typeparam name="TY">Тип объекта, записанного в точках по оси Y</typeparam>
    public interface IPointStream<TY> : IPointStream
    {
        /// <summary>
        /// Hides the untyped ReadExact with a version typed for Y.
        /// </summary>
        Point<decimal, TY>[] ReadExact(int length);
    }

    /// <summary>
    /// Определяет дополнительные методы для стримов с постоянным сдвигом по оси X
    /// </summary>
    public interface IRegularPointStream : IPointStream
    {
        /// <summary>
        /// Сдвиг по оси X между двумя последовательными точками
        /// </summary>
        double XStep
        {
            // It is constant for the stream, so X for index i is XMin plus i times XStep within a
            // section.
            get;
        }

        /// <summary>
        /// Записывает набор значений в стрим
        /// </summary>
        /// <param name="x">Начальное значение по оси X для записи. Переменная будет автоматически изменена на
        /// последнее записанное</param>
        /// <param name="values">Коллекция, содержащая записываемые значения</param>
        /// <param name="newSectionCreated">Переменная, определяющая, был ли записанный набор значений
        /// записан в новую секцию</param>
        void Write(ref decimal x, Array values, out bool newSectionCreated);
    }

    /// <summary>
    /// Typed stream with a constant step along X.
    /// </summary>
    /// <typeparam name="TY">Тип объекта, записанного в точках по оси Y</typeparam>
    public interface IRegularPointStream<TY> : IRegularPointStream, IPointStream<TY>
    {
    }

    /// <summary>
    /// Указывает, какой тип округления будет применен
    /// </summary>
    public enum Rounding
    {
        /// <summary>
        /// Округляет в большую сторону, то есть формирует правую границу
        /// </summary>
        Ceiling = 0,
        /// <summary>
        /// Округляет в меньшую сторону, то есть формирует левую границу
        /// </summary>
        Floor = 1
    }

}
