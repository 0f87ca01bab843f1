using System;

namespace PrivoTec {
	/// <summary>
	/// A wrapper around one native PrivoTec object.
	/// </summary>
	public interface IPrivoTecBase {
		IntPtr ClassPtr { get; }
		bool Owned { get; }
	}
}
