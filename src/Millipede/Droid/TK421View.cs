/*
 * Xamarin.Forms element that carries callbacks: the page sets OnCreated, OnComannderCreated and
 * OnRender, and TK421ViewRenderer fills in RequestRender, OnPause and OnResume.
 */
using System;
using Xamarin.Forms;

namespace Millipede.Droid
{
	public class TK421View : View
	{
		public TK421View ()
		{
		}

		public System.Action OnCreated
		{
			get;
			set;
		}

		public System.Action OnComannderCreated
		{
			get;
			set;
		}

		public Func<bool> OnRender
		{
			get;
			set;
		}

		public Action RequestRender
		{
			get;
			set;
		}

		public Action OnPause
		{
			get;
			set;
		}

		public Action OnResume
		{
			get;
			set;
		}
	}
}
