/*
 * Four plain enums whose values count up from zero; Neighbor lists six directions as three
 * opposite pairs.
 */
namespace Autotiles3D
{
    public enum GridMode
    {
        Center,
        Origin
    }

    public enum LevelSize
    {
        Finite,
        Infinite
    }

    public enum Neighbor
    {
        Left,
        Right,
        Back,
        Front,
        Down,
        Up
    }

    public enum Relation
    {
        None,
        Arrow,
        Edge
    }
}
