using System;
using SharedLib;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using SharedLib.Commands;
using Win32API.Modules;
using Win32API.Headers.Winbase;

namespace SharedLib.Dispatcher.Operations
{
	public class GetScreenImage : IOperationBase
	{
		private object opLock = new object();
		public GetScreenImage (IDispatcherCommand cmd) : base(cmd)
		{
			
		}

		private Bitmap LastImage {
			get;
			set;
		}

		private byte[] LastImageData {
			get;
			set;
		}

		private void TryDisposeLast()
		{
			lock (opLock) {
				if (LastImage != null) {
					LastImage.Dispose ();
					LastImage = null;
					LastImageData = null;
				}
			}
		}

		public override void Execute ()
		{
			RaiseStarted();
		}

		public override void Update(params object[] parameters)
		{
			lock (opLock) {
				if (parameters.Length > 0) {
					IntPtr window = IntPtr.Zero;
					int currentUserSession = (int)parameters [0];
					int compression = 100;
					int desiredWidth = 0;
					int desiredHeight = 0;
					if (parameters.Length >= 2) {
						desiredWidth = (int)parameters [1];
					}
					if (parameters.Length >= 3) {
						desiredHeight = (int)parameters [2];
					}
					if (parameters.Length >= 4) {
						compression = (int)parameters [3];
					}
					if (parameters.Length >= 5) {
						window = (IntPtr)parameters [4];
					}
					bool resize = desiredHeight != 0 | desiredWidth != 0;
					Bitmap bmp = null;
					byte[] data = null;
					if (currentUserSession == 0) {
						TryDisposeLast ();
						

						bmp = CoreLib.Imaging.Imaging.CaptureWindowImage (window, true);
						data = CoreLib.Imaging.Imaging.DrawingBitmapToByte (bmp, compression);
						LastImage = bmp;
						LastImageData = data;
					} else {
						if (currentUserSession == 1) {
							if (LastImage != null) {
								data = LastImageData;
								bmp = LastImage;
							}
						}
					}
					if (((data != null) && (bmp != null)) && resize) {
						int height = bmp.Height;
						int width = bmp.Width;
						if (((height > desiredHeight) & (width > desiredWidth))) {
							
							double imageRatio = (double)width / (double)height;
							double desiredRatio = desiredHeight == 0 ? 0 : desiredWidth == 0 ? double.MaxValue : (double)desiredWidth / (double)desiredHeight;
							if (imageRatio > desiredRatio) {
								
								double scale = (double)width / (double)desiredWidth;
								desiredHeight = (int)(height / scale);
							} else if (imageRatio < desiredRatio) {
								double scale = (double)height / (double)desiredHeight;
								desiredWidth = (int)(width / scale);
							}
							bmp = CoreLib.Imaging.Imaging.Resize (bmp, desiredHeight, desiredWidth);
							data = CoreLib.Imaging.Imaging.DrawingBitmapToByte (bmp, compression);
							bmp.Dispose ();
						}
					}
					RaiseOperationUpdate (data);
				} else {
					RaiseInvalidParams ("Count");
				}
			}
		}

		public override void Release ()
		{
			TryDisposeLast ();
		}


	}
}
