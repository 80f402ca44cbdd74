/*
 * Instance wrappers over the static typed finders, marked with DataObject attributes so
 * design-time data binding can offer FindAll as the default select and Delete as the default
 * delete.
 */
using System;
using System.ComponentModel;
using System.Data;

namespace ZALNOMEX.LightOne
{
	[DataObject]
	public class MyDataObject<T> : MyObject<T> where T : MyObject
	{
		[DataObjectMethod(DataObjectMethodType.Select, true)]
		public T[] FindAll()
		{
			return MyObject<T>.FindAll();
		}
		
		[DataObjectMethod(DataObjectMethodType.Select, false)]
		public T FindById(Guid id)
		{
			return MyObject<T>.FindById(id);
		}
		
		[DataObjectMethod(DataObjectMethodType.Select, false)]
		public T[] FindById(Guid[] ids)
		{
			return MyObject<T>.FindById(ids);
		}
		
		[DataObjectMethod(DataObjectMethodType.Delete, true)]
		public void Delete(Guid id)
		{
			// An id with no matching T is ignored silently.
			T obj = MyObject<T>.FindById(id);
			if (obj != null)
				obj.Delete_();
		}
	}
}
