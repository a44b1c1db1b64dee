using System;
using System.Collections.Generic;
using System.Threading;

namespace Talnelio.Common.MetadataProvider
{
	public abstract class BaseFile
	{
		#region Members

		/// <summary>
		/// Shared by every instance, so at most four Process calls run at once across the whole
		/// process; a fifth caller blocks until one releases.
		/// </summary>
		private static Semaphore _semaphore = new Semaphore(4, 4);

		protected IDictionary<Property, object> _properties;
		protected const int DEFAULT_TIME_OUT = 10000;
		protected Exception _exception = null; //are there any relevant exceptions during process
		protected readonly string _fileName;

		#endregion

		#region .ctor

		protected BaseFile(string fileName)
		{
			_properties = new Dictionary<Property, object>();
			_fileName = fileName;
			Timeout = DEFAULT_TIME_OUT; //set default timeout
		}

		#endregion

		#region Properties
		/// <summary>
		/// A dictionary which the key is property name and the value is the property value. 
		/// If a property cannot be found probably because that file system is not supported, 
		/// a null is set as the property value. 
		/// If error occurred while retrieving properties, 
		/// the dictionary will be set as null.
		/// </summary>
        public IDictionary<Property, object> Properties 
        {
            get { return _properties; }
            set { _properties = value; }
        }

		/// <summary>
        /// Gets or sets the maximum amount of time in milliseconds the properties provider waits for the process to end.
        /// </summary>
        /// <value>The timeout.</value>
        public int Timeout { get; set; }
		#endregion

		#region Methods

		protected abstract Exception GetTimeoutException();

		protected abstract void RunProcess(); //override this method to do actual work

		/// <summary>
		/// Runs the process on a separate STA thread. 
		/// The calling thread waits for the process to end for the number of milliseconds specified by Timeout.
		/// </summary>
		public void Process()
		{
			_semaphore.WaitOne();
			try
			{
				Thread t = new Thread(RunProcess);
				t.SetApartmentState(ApartmentState.STA);
				t.Start();
				// On timeout the worker thread is not stopped; it keeps running, and the semaphore
				// slot is released anyway in finally.
				if (!t.Join(Timeout))
				{
					throw GetTimeoutException();
				}
				// Only seen if RunProcess stores its failure in _exception; an exception thrown
				// out of RunProcess itself is not caught here.
				if (_exception != null)
				{
					//let the caller know that we had an error in one of the steps
					throw _exception;
				}
			}
			finally
			{
				_semaphore.Release();
			}
		}

		#endregion
	}
}
