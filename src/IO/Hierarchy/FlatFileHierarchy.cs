namespace LANTAVEX.IO.Hierarchy
{
    /// <summary>
    /// Файловая иерархия, которая представляет файлы в виде единого файла-контейнера.
    /// </summary>
    public class FlatFileHierarchy
    {
    }
}
