/*
 * Holds the to-do items in an observable collection that starts empty; the setter replaces the
 * whole instance.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace MineFriendsForms
{
	public class ToDoListViewModel
	{
		ObservableCollection<ToDoItem> _todoItems = new ObservableCollection<ToDoItem>();

		public ObservableCollection<ToDoItem> TodoItems
		{
			get{ return _todoItems; }
			set{_todoItems = value;}
		}

	}
}
