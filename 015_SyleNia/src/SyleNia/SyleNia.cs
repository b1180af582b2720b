/*
 * Two growable buffers, an int stack and a char builder, keep a count beside an array and double
 * the array once a write fills it, so the next write always has a free slot. Each passes old
 * array, new array and count to ArrayUtil.p before switching arrays, and first use of either type
 * runs AsnResolverElement.RegisterResolver.
 */
namespace SyleNia
{
    sealed class IntStack
    {
        private const int InitialCapacity=16;
        private ArrayState state;
        public void Clear()
        {
            // Only the count is reset; old values stay in the array until later pushes overwrite
            // them.
            state.E=0;
        }
        public void Push(int value)
        {
            int[] items=state.x;
            int index=state.E;
            state.E=index+1;
            items[index]=value;
            // The 16th push makes the count 16, equal to the capacity, so the array grows to 32 at
            // once.
            if(state.E==state.f)
            {
                state.f=state.f*2;
                int[] grown=new int[state.f];
                ArrayUtil.p(state.x,0,grown,0,state.E);
                state.x=grown;
            }
        }
        public int Pop()
        {
            int[] items=state.x;
            // With an empty stack the index is -1 and the array access throws
            // IndexOutOfRangeException.
            int index=state.E-1;
            state.E=index;
            return items[index];
        }
        public int Peek()
        {
            return state.x[state.E-1];
        }
        public int Count()
        {
            return state.E;
        }
        public IntStack()
        {
            state.x=new int[InitialCapacity];
            state.f=InitialCapacity;
            state.E=0;
        }
        static IntStack()
        {
            AsnResolverElement.RegisterResolver();
        }
    }
    sealed class CharBuilder
    {
        private int length;
        private int capacity;
        private SecurityConstants.CharBuffer buffer;
        public CharBuilder():this(16)
        {
        }
        public CharBuilder(int initialCapacity)
        {
            buffer=new SecurityConstants.CharBuffer();
            buffer.Chars=null;
            length=0;
            capacity=0;
            buffer.Chars=new char[initialCapacity];
            capacity=initialCapacity;
        }
        private void Grow()
        {
            capacity*=2;
            // Doubling past int.MaxValue wraps negative, so the capacity is pinned at int.MaxValue
            // instead.
            if(capacity<0)
            {
                capacity=int.MaxValue;
            }
            char[] grown=new char[capacity];
            ArrayUtil.p(buffer.Chars,0,grown,0,length);
            buffer.Chars=grown;
        }
        public void Append(char value)
        {
            char[] chars=buffer.Chars;
            int index=length;
            length=index+1;
            chars[index]=value;
            if(length==capacity)
            {
                this.Grow();
            }
        }
        public int Length
        {
            get
            {
                return length;
            }
        }
        public void Clear()
        {
            length=0;
        }
        public override string ToString()
        {
            return new string(buffer.Chars,0,length);
        }
        /// <summary>
        /// End is exclusive and both bounds are clamped: with length 5, Substring(-2, 9) becomes
        /// start 0, end 5 and returns all five chars.
        /// </summary>
        public string Substring(int start,int end)
        {
            if(start<0)
            {
                start=0;
            }
            if(end>length)
            {
                end=length;
            }
            if(end<=start)
            {
                return "";
            }
            return new string(buffer.Chars,start,end-start);
        }
        static CharBuilder()
        {
            AsnResolverElement.RegisterResolver();
        }
    }
}
