/*
 * Static factory contract so generic code can create fixed-size byte buffers.
 */
namespace LilGit.Buffers;

internal interface IPreallocatedBuffer<TSelf> where TSelf : struct, IPreallocatedBuffer<TSelf>
{ 
    Memory<byte> Data { get; }
    abstract static TSelf Create(int size);
}
