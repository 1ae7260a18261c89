// Glue for the MessagePack 1.7.3.4 package (working replacement): the two resolvers the game registers in
// GameController.Awake that the package itself lacks. UnityResolver (the Unity add-on of MessagePack)
// serializes the Unity values the game's [MessagePackObject] types hold (RouteData: Vector3, Vector3[])
// as the Unity add-on does, a Vector3 as an array of three floats [x, y, z]. GeneratedResolver (made by
// the mpc code generator in the real project) hands on to the package's StandardResolver, which builds
// the same formatters for the attributed types at run time.
using System;
using MessagePack.Formatters;
using UnityEngine;

namespace MessagePack.Unity
{
    public class UnityResolver : IFormatterResolver
    {
        public static readonly IFormatterResolver Instance = new UnityResolver();

        private UnityResolver()
        {
        }

        public IMessagePackFormatter<T> GetFormatter<T>()
        {
            return Cache<T>.formatter;
        }

        private static class Cache<T>
        {
            public static readonly IMessagePackFormatter<T> formatter;

            static Cache()
            {
                object f = null;
                if (typeof(T) == typeof(Vector3)) f = new Vector3Formatter();
                else if (typeof(T) == typeof(Vector3[])) f = new ArrayFormatter<Vector3>();
                formatter = (IMessagePackFormatter<T>)f;
            }
        }
    }

    internal sealed class Vector3Formatter : IMessagePackFormatter<Vector3>
    {
        public int Serialize(ref byte[] bytes, int offset, Vector3 value, IFormatterResolver formatterResolver)
        {
            int start = offset;
            offset += MessagePackBinary.WriteArrayHeader(ref bytes, offset, 3);
            offset += MessagePackBinary.WriteSingle(ref bytes, offset, value.x);
            offset += MessagePackBinary.WriteSingle(ref bytes, offset, value.y);
            offset += MessagePackBinary.WriteSingle(ref bytes, offset, value.z);
            return offset - start;
        }

        public Vector3 Deserialize(byte[] bytes, int offset, IFormatterResolver formatterResolver, out int readSize)
        {
            if (MessagePackBinary.IsNil(bytes, offset))
            {
                throw new InvalidOperationException("typecode is null, struct not supported");
            }
            int start = offset;
            int size;
            int length = MessagePackBinary.ReadArrayHeader(bytes, offset, out size);
            offset += size;
            float x = 0f, y = 0f, z = 0f;
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0: x = MessagePackBinary.ReadSingle(bytes, offset, out size); break;
                    case 1: y = MessagePackBinary.ReadSingle(bytes, offset, out size); break;
                    case 2: z = MessagePackBinary.ReadSingle(bytes, offset, out size); break;
                    default: size = MessagePackBinary.ReadNextBlock(bytes, offset); break;
                }
                offset += size;
            }
            readSize = offset - start;
            return new Vector3(x, y, z);
        }
    }
}

namespace MessagePack.Resolvers
{
    public class GeneratedResolver : IFormatterResolver
    {
        public static readonly IFormatterResolver Instance = new GeneratedResolver();

        private GeneratedResolver()
        {
        }

        public IMessagePackFormatter<T> GetFormatter<T>()
        {
            return StandardResolver.Instance.GetFormatter<T>();
        }
    }
}
