/*
 * A fixed ring buffer of 1024 slots for passing items between threads, with events that block
 * Enqueue while full and Dequeue while empty.
 */
using System.Threading;
using torlarex;

public class PCQueue<T>
{
	private const int MAX_SIZE = 1024;
	private readonly T[] queue;
	private int read_at;     //下一个要读的内容
	private int write_at;    //下一个要写的内容[队尾]

	private ManualResetEvent fullEvent;
	private ManualResetEvent emptyEvent;
	private Mutex mutex;

	public PCQueue()
	{
		this.queue = new T[MAX_SIZE];
		this.read_at = this.write_at = 0;
		this.fullEvent = new ManualResetEvent(true);
		this.emptyEvent = new ManualResetEvent(false);
		this.mutex = new Mutex();
	}
	//清空
	private void Clear()
	{
		T data;
		while (TryDequeue(out data));
	}

	private bool IsEmpty()
	{
		return read_at == write_at;
	}

	private bool IsFull()
	{
		// One slot always stays unused so full and empty can be told apart, so at most 1023 items
		// are held.
		return ((write_at + 1) % MAX_SIZE) == read_at;
	}

	private void Produce(T item)
	{
		queue[write_at] = item;
		IncreaseWrite();
	}

	private T Consume()
	{
		T item = queue[read_at];
		IncreaseRead();
		return item;
	}

	private void IncreaseWrite()
	{
		mutex.WaitOne();
		write_at = (write_at + 1) % MAX_SIZE;
		// Checked after the move: a full queue resets fullEvent so later Enqueue calls wait for a
		// read.
		if (IsFull())
			fullEvent.Reset();
		emptyEvent.Set();
		mutex.ReleaseMutex();
	}

	private void IncreaseRead()
	{
		mutex.WaitOne();
		read_at = (read_at + 1) % MAX_SIZE;
		if (IsEmpty())
			emptyEvent.Reset();
		fullEvent.Set();
		mutex.ReleaseMutex();
	}


	//阻塞的
	public void Enqueue(T item)
	{
		fullEvent.WaitOne();
		Produce(item);
	}

	public T Dequeue()
	{
		emptyEvent.WaitOne();
		return Consume();
	}


	//非阻塞的
	public bool TryDequeue(out T item)
	{
		item = default(T);
		// A zero timeout only polls the empty event, returning false at once when nothing is
		// queued.
		if (emptyEvent.WaitOne(0))
		{
			item = Dequeue();
			return true;
		}
		return false;
	}

	public bool TryEnqueue(T item)
	{
		if (fullEvent.WaitOne(0))
		{
			Enqueue(item);
			return true;
		}
		return false;
	}

	public void ReleaseResource()
	{
		// No queue operation should follow, as each one waits on these handles.
		fullEvent.Close();
		emptyEvent.Close();
		mutex.Close();
	}



}
