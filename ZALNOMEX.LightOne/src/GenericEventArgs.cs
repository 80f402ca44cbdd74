/*
 * Event arguments holding one value of any type, set through the constructor or later through
 * Content.
 */
using System;

namespace ZALNOMEX.LightOne
{
    public class GenericEventArgs<T> : EventArgs
    {
        private T content;

        public T Content
        {
            get { return content; }
            set { content = value; }
        }

        public GenericEventArgs() { }

        public GenericEventArgs(T content)
        {
            this.content = content;
        }
    }
}
