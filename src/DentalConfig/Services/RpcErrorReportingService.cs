/*
 * Turns session events into single-line text messages and hands them to the error reporting
 * service through one lazily created shared instance. The caller's file name and member name are
 * filled in by the compiler attributes, and the file name without extension becomes the Service
 * field.
 */
using DentalConfig.Services.FileSystem;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace DentalConfig.Services
{
	public class RpcErrorReportingService : IRpcErrorReportingService
	{
		private static RpcErrorReportingService _instance;

		/// <summary>
		/// Created on first access and reused afterwards; the private constructor keeps this the
		/// only instance.
		/// </summary>
		public static RpcErrorReportingService Instance => _instance ?? (_instance = new RpcErrorReportingService());

		/// <summary>
		/// Both dependencies are settable from internal code, so they can be replaced after the
		/// instance exists.
		/// </summary>
		internal IErrorReportingService ErrorReportingService { get; set; } = new ErrorReportingService();

		internal IFileSystemService FileSystemService { get; set; } = new FileSystemService();

		private RpcErrorReportingService()
		{
		}

		public void AddSessionEvent(
			RpcEventType type,
			List<(string name, string value)> data = null,
			[CallerFilePath] string callerFilePath = null,
			[CallerMemberName] string nameOfFunction = null)
		{
			var message = BuildMessage(
				false,
				type.ToString(),
				data,
				callerFilePath,
				nameOfFunction);

			ErrorReportingService.AddSessionEvent(message);
		}

		public void AddSessionEvent(
			RpcErrorEventType type,
			List<(string name, string value)> data = null,
			[CallerFilePath] string callerFilePath = null,
			[CallerMemberName] string nameOfFunction = null)
		{
			var message = BuildMessage(
				true,
				type.ToString(),
				data,
				callerFilePath,
				nameOfFunction);

			ErrorReportingService.AddSessionEvent(message);
		}

		private string BuildMessage(
			bool isError,
			string typeString,
			List<(string name, string value)> data,
			string callerFilePath,
			string nameOfFunction)
		{
			var serviceName = FileSystemService.ToFile(callerFilePath).FileNameWithoutExtension;

			// Example: error type Connect from FooService.cs in Run with data (id, 7) and (x,
			// null) gives DentalCADRPCError_OperationConnect(Service="FooService", Function="Run",
			// id="7", x="Unknown").
			var errorMessageBuilder = new StringBuilder("DentalCADRPC");

			if (isError)
			{
				errorMessageBuilder.Append("Error");
			}

			errorMessageBuilder.Append($"_Operation{typeString}(")
				.Append($@"Service=""{serviceName}"", ")
				.Append($@"Function=""{nameOfFunction}""");

			if (data == null)
			{
				return errorMessageBuilder.Append(')').ToString();
			}

			foreach (var line in data)
			{
				var name = line.name;
				var value = line.value;
				// Names and values are inserted as given; only a null value is replaced by
				// Unknown.
				errorMessageBuilder.Append($@", {name}=""{value ?? "Unknown"}""");
			}

			return errorMessageBuilder.Append(')').ToString();
		}
	}
}
