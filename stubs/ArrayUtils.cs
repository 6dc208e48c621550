// Stand-in for the ArrayUtils class of the Nova.SampleFrameWork framework, which no registry serves:
// only the two members that RSAHelper.DecryptFile calls.
using System;

namespace Nova.SampleFrameWork.Utilities
{
    public static class ArrayUtils
    {
        /// <summary>
        /// 返回从start开始到end（不含）的元素组成的新数组
        /// </summary>
        public static T[] Slice<T>(T[] array, int start, int end)
        {
            T[] result = new T[end - start];
            Array.Copy(array, start, result, 0, result.Length);
            return result;
        }

        /// <summary>
        /// 把source的前length个元素复制到destination中destinationIndex开始的位置
        /// </summary>
        public static void Copy<T>(T[] source, int length, T[] destination, int destinationIndex)
        {
            Array.Copy(source, 0, destination, destinationIndex, length);
        }
    }
}
