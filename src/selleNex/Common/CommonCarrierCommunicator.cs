/*
 * Exposes carrier operations (creating and deleting shipments, creating and cancelling pickups,
 * checking routing, listing branches) as SQL Server CLR table-valued functions that forward each
 * call to a web API. Every entry method appends a fixed "Carrier/..." segment to the caller's base
 * URL, sends the parameters as an escaped query string (or, for routing, as a posted object), and
 * hands the reply list to SQL Server. SQL Server then calls the matching Fill...Row method once
 * per element to split it into the columns declared in the matching table definition. Failures
 * become a single row marked "ERROR", except branch lookups, which rethrow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Globalization;
using System.IO;
using System.Net.Security;
using System.Xml;

namespace selleNex.Common
{
	/// <summary>
	/// All members are static and the class keeps no state between calls, so each SQL invocation
	/// builds its own URL and request from its arguments alone.
	/// </summary>
	public class CommonCarrierCommunicator
	{

		/// <summary>
		/// Columns pair by position with the out parameters of FillColloLabelInfoResultRow after
		/// rowObject, so a column added, removed or reordered here needs the same change in that
		/// method's signature and assignments.
		/// </summary>
		private const string ColloLabelInfoResultDefinition =
		  @"ColloID int, ZPLText nvarchar(max), PDFContent nvarchar(max), HighestSeverity nvarchar(35), Notifications nvarchar(max),
			  JobID nvarchar(30), CarrierCode nvarchar(10), ServiceTypeDescription nvarchar(30), PackagingDescription nvarchar(30),
			  UrsaPrefixCode nvarchar(10), UrsaSuffixCode nvarchar(10), DestinationLocationID nvarchar(10), DestinationServiceArea nvarchar(10),
			  AirportID nvarchar(10), ServiceCode nvarchar(10), TrackingNumber nvarchar(35), MasterTrackingNumber nvarchar(35),
			  Consignment nvarchar(30), LabelDataXml xml, Barcode1 nvarchar(50), Barcode2 nvarchar(50),
			  Foreignbarcode1 nvarchar(50), Foreignbarcode2 nvarchar(50), SortCode01 nvarchar(50), SortCode02 nvarchar(50),
			  SortCode03 nvarchar(50), SortCode04 nvarchar(50), SortCode05 nvarchar(50), SortCode06 nvarchar(50), SortCode07 nvarchar(50),
			  SortCode08 nvarchar(50), SortCode09 nvarchar(50), SortCode10 nvarchar(50), SortCode11 nvarchar(50), SortCode12 nvarchar(50),
			  DepotName nvarchar(50), Warnings nvarchar(max), WebServiceUrl nvarchar(max), 
			  RequestString nvarchar(max), ResponseString nvarchar(max), ShipmentCode nvarchar(30), AdditionalContentXml xml";

		/// <summary>
		/// Column list for CreatePickup and CancelPickup; it pairs by position with the out
		/// parameters of FillShipmentPickupResultResultRow.
		/// </summary>
		private const string ShipmentPickupResultDefinition =
		  @"ShipmentID int, HighestSeverity nvarchar(35), Notifications nvarchar(max),
			  JobID nvarchar(30), ConfirmationNumber nvarchar(50), PickupDataXml xml,
			  Warnings nvarchar(max), WebServiceUrl nvarchar(max), 
			  RequestString nvarchar(max), ResponseString nvarchar(max), AdditionalString nvarchar(max), AdditionalContentXml xml";

		/// <summary>
		/// PAC bigint pairs with the long out parameter and Longitude/Latitude float with the
		/// double ones in FillBranchDataResultRow, so these SQL types must stay in step with those
		/// .NET types.
		/// </summary>
		private const string BranchDataResultDefinition =
			@"BranchKey nvarchar(40), Longname nvarchar(255), Name1 nvarchar(100), Name2 nvarchar(100), Name3 nvarchar(100), BranchType nvarchar(35), PAC bigint, 
            CountryCode nvarchar(2), ProvinceCode nvarchar(50), PostalCode nvarchar(15), City nvarchar(100), Street nvarchar(100), StreetNumber nvarchar(100),
            OpeningHourFormatted nvarchar(500), Phone nvarchar(40), Mobile nvarchar(40), Email nvarchar(255), Longitude float, Latitude float, 
            BranchNumber nvarchar(35), AirlineDistance nvarchar(25), BranchDataXml xml";

		/// <summary>
		/// Returns whatever list RestApi.GetList yields; SQL Server turns each element into a row
		/// through FillColloLabelInfoResultRow. Any exception inside the try, including debug-file
		/// I/O errors, becomes one error row instead of a SQL error.
		/// </summary>
		[SqlFunction(FillRowMethodName = "FillColloLabelInfoResultRow", TableDefinition = ColloLabelInfoResultDefinition)]
		public static IEnumerable CreateShipment(string baseServiceUrl, string carrierName, int clientID, int orgUnitID, int shipmentID, bool isTest, string debugFolderPath)
		{
			try
			{
				// debug informations to file
				string selleNexNewQuery;
				// Tick count of the local clock, taken once, so the renamed debug file and the
				// logged query refer to the same call.
				string selleNexDebugTime = System.DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture);

				// A path such as "C:\dbg\log.txt" becomes "C:\dbg\log" + ticks + ".txt", e.g.
				// "C:\dbg\log12345.txt"; the comparison is case-sensitive, so a name ending in
				// ".TXT" keeps its name unchanged.
				if (!string.IsNullOrEmpty(debugFolderPath) && debugFolderPath.EndsWith(".txt"))
				{
					var pos = debugFolderPath.Length - 4;
					debugFolderPath = debugFolderPath.Substring(0, pos) + selleNexDebugTime + ".txt";
				}

				// Unlike the other entry methods, this one rejects a null or empty base URL up
				// front; the exception is caught below and reported as an error row carrying this
				// message.
				if (string.IsNullOrEmpty(baseServiceUrl))
				{
					throw new ArgumentNullException("baseServiceUrl", "SelleNexWebAPIUrl konnte nicht gefunden werden. Bitte überprüfen Sie die cfSystemVariables - Einträge");
				}

				UriBuilder builder = new UriBuilder(baseServiceUrl);
				// The slash is needed before appending: base path "/api" becomes "/api/" and then
				// "/api/Carrier/CreateShipment", whereas without it the result would be
				// "/apiCarrier/CreateShipment".
				if (!builder.Path.EndsWith("/"))
				{
					builder.Path += "/";
				}

				builder.Path += "Carrier/CreateShipment";

				// Numbers use invariant culture so a value such as -5 never picks up locale
				// formatting, isTest is sent as "True" or "False", and the debug path sent is the
				// already-renamed one.
				selleNexNewQuery = String.Format("carrierName={0}&clientID={1}&orgUnitID={2}&shipmentID={3}&isTest={4}&debugFolderPath={5}", Uri.EscapeDataString(carrierName),
						Uri.EscapeDataString(clientID.ToString(CultureInfo.InvariantCulture)),
						Uri.EscapeDataString(orgUnitID.ToString(CultureInfo.InvariantCulture)),
						Uri.EscapeDataString(shipmentID.ToString(CultureInfo.InvariantCulture)),
						Uri.EscapeDataString(isTest.ToString()),
						Uri.EscapeDataString(debugFolderPath ?? ""));

				builder.Query = selleNexNewQuery;

				// FileMode.Append creates the file if it does not exist; only the path of the
				// request URL is logged, not its host or the query parameters that follow it.
				if (!string.IsNullOrEmpty(debugFolderPath))
				{
					// debug infos to a file
					using (var fileStream = new FileStream(debugFolderPath, FileMode.Append, FileAccess.Write))
					using (var streamWriter = new StreamWriter(fileStream))
					{
						streamWriter.Write("Date: " + System.DateTime.Now.ToString(CultureInfo.InvariantCulture) + "\r\n");
						streamWriter.Flush();
						streamWriter.Write("SelleNexNewQuery: " + selleNexNewQuery + "\r\n");
						streamWriter.Flush();
						streamWriter.Write("SelleNexUri: " + builder.Path + "\r\n");
						streamWriter.Flush();
					}
				}

				// The caller's query consumes this list row by row through
				// FillColloLabelInfoResultRow.
				return RestApi.GetList<ColloLabelInfoReply>(builder.Uri);

			}
			catch (Exception e)
			{
				return BuildUnhandledColloLabelInfoExceptionResult(e);
			}
		}

		/// <summary>
		/// Same URL and query construction as CreateShipment but against "Carrier/DeleteShipment",
		/// without the base-URL check, without renaming the debug path and without writing a debug
		/// file locally. A null carrierName makes Uri.EscapeDataString throw, which ends in an
		/// error row.
		/// </summary>
		[SqlFunction(FillRowMethodName = "FillColloLabelInfoResultRow", TableDefinition = ColloLabelInfoResultDefinition)]
		public static IEnumerable DeleteShipment(string baseServiceUrl, string carrierName, int clientID, int orgUnitID, int shipmentID, bool isTest, string debugFolderPath)
		{
			try
			{
				UriBuilder builder = new UriBuilder(baseServiceUrl);
				if (!builder.Path.EndsWith("/"))
				{
					builder.Path += "/";
				}

				builder.Path += "Carrier/DeleteShipment";
				var selleNexNewQuery = String.Format("carrierName={0}&clientID={1}&orgUnitID={2}&shipmentID={3}&isTest={4}&debugFolderPath={5}", Uri.EscapeDataString(carrierName),
						Uri.EscapeDataString(clientID.ToString(CultureInfo.InvariantCulture)),
						Uri.EscapeDataString(orgUnitID.ToString(CultureInfo.InvariantCulture)),
						Uri.EscapeDataString(shipmentID.ToString(CultureInfo.InvariantCulture)),
						Uri.EscapeDataString(isTest.ToString()),
						Uri.EscapeDataString(debugFolderPath ?? ""));

				builder.Query = selleNexNewQuery;

				return RestApi.GetList<ColloLabelInfoReply>(builder.Uri);

			}
			catch (Exception e)
			{
				return BuildUnhandledColloLabelInfoExceptionResult(e);
			}
		}

		/// <summary>
		/// SQL Server calls this once per object enumerated from CreateShipment or DeleteShipment;
		/// each out parameter fills the column at the same position in
		/// ColloLabelInfoResultDefinition.
		/// </summary>
		public static void FillColloLabelInfoResultRow(
		  object rowObject,
		  out int colloID,
		  out SqlString zplText,
		  out SqlString pdfContent,
		  out SqlString highestSeverity,
		  out SqlString notifications,
		  out SqlString jobID,
		  out SqlString carrierCode,
		  out SqlString serviceTypeDescription,
		  out SqlString packagingDescription,
		  out SqlString ursaPrefixCode,
		  out SqlString ursaSuffixCode,
		  out SqlString destinationLocationID,
		  out SqlString destinationServiceArea,
		  out SqlString airportID,
		  out SqlString serviceCode,
		  out SqlString trackingNumber,
		  out SqlString masterTrackingNumber,
		  out SqlString consignment,
		  out SqlXml labelDataXml,
		  out SqlString barcode1,
		  out SqlString barcode2,
		  out SqlString foreignBarcode1,
		  out SqlString foreignBarcode2,
		  out SqlString sortCode01,
		  out SqlString sortCode02,
		  out SqlString sortCode03,
		  out SqlString sortCode04,
		  out SqlString sortCode05,
		  out SqlString sortCode06,
		  out SqlString sortCode07,
		  out SqlString sortCode08,
		  out SqlString sortCode09,
		  out SqlString sortCode10,
		  out SqlString sortCode11,
		  out SqlString sortCode12,
		  out SqlString depotName,
		  out SqlString warnings,
		  out SqlString webServiceUrl,
		  out SqlString requestString,
		  out SqlString responseString,
		  out SqlString shipmentCode,
		  out SqlXml additionalContentXml)
		{
			// The cast holds because both shipment functions, and their error path, only yield
			// ColloLabelInfoReply objects.
			ColloLabelInfoReply reply = (ColloLabelInfoReply)rowObject;

			colloID = reply.ColloID;
			zplText = reply.ZPLText;
			pdfContent = reply.PDFContent;
			highestSeverity = reply.HighestSeverity;
			notifications = reply.Notifications;
			jobID = reply.JobID;
			carrierCode = reply.CarrierCode;
			serviceTypeDescription = reply.ServiceTypeDescription;
			packagingDescription = reply.PackagingDescription;
			ursaPrefixCode = reply.UrsaPrefixCode;
			ursaSuffixCode = reply.UrsaSuffixCode;
			destinationLocationID = reply.DestinationLocationID;
			destinationServiceArea = reply.DestinationServiceArea;
			airportID = reply.AirportID;
			serviceCode = reply.ServiceCode;
			trackingNumber = reply.TrackingNumber;
			masterTrackingNumber = reply.MasterTrackingNumber;
			consignment = reply.Consignment;
			// XML columns go through StringToSqlXml, so a null or empty string from the reply
			// yields a null here rather than an XML parse of empty text.
			labelDataXml = StringToSqlXml(reply.LabelDataXml);
			barcode1 = reply.Barcode1;
			barcode2 = reply.Barcode2;
			foreignBarcode1 = reply.ForeignBarcode1;
			foreignBarcode2 = reply.ForeignBarcode2;
			sortCode01 = reply.SortCode01;
			sortCode02 = reply.SortCode02;
			sortCode03 = reply.SortCode03;
			sortCode04 = reply.SortCode04;
			sortCode05 = reply.SortCode05;
			sortCode06 = reply.SortCode06;
			sortCode07 = reply.SortCode07;
			sortCode08 = reply.SortCode08;
			sortCode09 = reply.SortCode09;
			sortCode10 = reply.SortCode10;
			sortCode11 = reply.SortCode11;
			sortCode12 = reply.SortCode12;
			depotName = reply.DepotName;
			warnings = reply.Warnings;
			webServiceUrl = reply.WebServiceUrl;
			requestString = reply.RequestString;
			responseString = reply.ResponseString;
			shipmentCode = reply.ShipmentCode;
			additionalContentXml = StringToSqlXml(reply.AdditionalContentXml);
		}

		/// <summary>
		/// Produces the one-row result reported when a shipment call fails. For a WebApiException
		/// the message and type come from the server-side error it carries; otherwise they come
		/// from the local exception. In both cases RequestString holds the local stack trace, and
		/// HighestSeverity "ERROR" is what lets the SQL caller tell this row apart from a real
		/// label.
		/// </summary>
		private static List<ColloLabelInfoReply> BuildUnhandledColloLabelInfoExceptionResult(Exception e)
		{
			var wae = e as WebApiException;
			if (wae != null)
			{
				return new List<ColloLabelInfoReply>()
				{
					new ColloLabelInfoReply()
					{
						HighestSeverity = "ERROR",
						Notifications = wae.Error.ExceptionMessage,
						Warnings = wae.Error.ExceptionType,
						RequestString = e.StackTrace
					}
				};
			}
			else
			{
				return new List<ColloLabelInfoReply>()
				{
					new ColloLabelInfoReply()
					{
						HighestSeverity = "ERROR",
						Notifications = e.Message,
						Warnings = e.GetType().Name,
						RequestString = e.StackTrace
					}
				};
			}
		}

		/// <summary>
		/// Optional text arguments are sent as empty values when null, so the service always
		/// receives every key, e.g. a null packageLocation becomes "packageLocation=".
		/// </summary>
		[SqlFunction(FillRowMethodName = "FillShipmentPickupResultResultRow", TableDefinition = ShipmentPickupResultDefinition)]
		public static IEnumerable CreatePickup(string baseServiceUrl, string carrierName, int clientID, int orgUnitID, int shipmentID, string packageLocation, string buildingPartCode, string buildingPartDescription, string companyCloseTime, string cutoffTime, bool isTest, string debugFolderPath)
		{
			try
			{
				UriBuilder builder = new UriBuilder(baseServiceUrl);
				if (!builder.Path.EndsWith("/"))
				{
					builder.Path += "/";
				}

				builder.Path += "Carrier/CreatePickup";
				var selleNexNewQuery = String.Format("carrierName={0}&clientID={1}&orgUnitID={2}&shipmentID={3}&packageLocation={4}&buildingPartCode={5}&buildingPartDescription={6}&companyCloseTime={7}&cutoffTime={8}&isTest={9}&debugFolderPath={10}", Uri.EscapeDataString(carrierName),
						Uri.EscapeDataString(clientID.ToString(CultureInfo.InvariantCulture)),
						Uri.EscapeDataString(orgUnitID.ToString(CultureInfo.InvariantCulture)),
						Uri.EscapeDataString(shipmentID.ToString(CultureInfo.InvariantCulture)),
						Uri.EscapeDataString(packageLocation ?? ""),
						Uri.EscapeDataString(buildingPartCode ?? ""),
						Uri.EscapeDataString(buildingPartDescription ?? ""),
						Uri.EscapeDataString(companyCloseTime ?? ""),
						Uri.EscapeDataString(cutoffTime ?? ""),
						Uri.EscapeDataString(isTest.ToString()),
						Uri.EscapeDataString(debugFolderPath ?? ""));

				builder.Query = selleNexNewQuery;
				return RestApi.GetList<ShipmentPickupReply>(builder.Uri);
			}
			catch (Exception e)
			{
				return BuildUnhandledPickupExceptionResult(e);
			}
		}

		/// <summary>
		/// confirmationNumber is escaped without a null fallback, so passing NULL raises
		/// ArgumentNullException inside the try and the caller gets a single "ERROR" row instead of
		/// a request.
		/// </summary>
		[SqlFunction(FillRowMethodName = "FillShipmentPickupResultResultRow", TableDefinition = ShipmentPickupResultDefinition)]
		public static IEnumerable CancelPickup(string baseServiceUrl, string carrierName, int clientID, int orgUnitID, int shipmentID, string confirmationNumber, bool isTest, string debugFolderPath)
		{
			try
			{
				UriBuilder builder = new UriBuilder(baseServiceUrl);
				if (!builder.Path.EndsWith("/"))
				{
					builder.Path += "/";
				}

				builder.Path += "Carrier/CancelPickup";
				var selleNexNewQuery = String.Format("carrierName={0}&clientID={1}&orgUnitID={2}&shipmentID={3}&confirmationNumber={4}&isTest={5}&debugFolderPath={6}", Uri.EscapeDataString(carrierName),
						Uri.EscapeDataString(clientID.ToString(CultureInfo.InvariantCulture)),
						Uri.EscapeDataString(orgUnitID.ToString(CultureInfo.InvariantCulture)),
						Uri.EscapeDataString(shipmentID.ToString(CultureInfo.InvariantCulture)),
						Uri.EscapeDataString(confirmationNumber),
						Uri.EscapeDataString(isTest.ToString()),
						Uri.EscapeDataString(debugFolderPath ?? ""));

				builder.Query = selleNexNewQuery;
				return RestApi.GetList<ShipmentPickupReply>(builder.Uri);
			}
			catch (Exception e)
			{
				return BuildUnhandledPickupExceptionResult(e);
			}
		}

		/// <summary>
		/// Called once per ShipmentPickupReply from CreatePickup or CancelPickup; out parameters
		/// pair by position with ShipmentPickupResultDefinition.
		/// </summary>
		public static void FillShipmentPickupResultResultRow(
		  object rowObject,
		  out int shipmentID,
		  out SqlString highestSeverity,
		  out SqlString notifications,
		  out SqlString jobID,
		  out SqlString confirmationNumber,
		  out SqlXml pickupDataXml,
		  out SqlString warnings,
		  out SqlString webServiceUrl,
		  out SqlString requestString,
		  out SqlString responseString,
		  out SqlString additionalString,
		  out SqlXml additionalContentXml)
		{
			ShipmentPickupReply reply = (ShipmentPickupReply)rowObject;

			shipmentID = reply.ShipmentID;
			highestSeverity = reply.HighestSeverity;
			notifications = reply.Notifications;
			jobID = reply.JobID;
			confirmationNumber = reply.ConfirmationNumber;
			// Both XML columns go through StringToSqlXml, which gives null for null or empty text.
			pickupDataXml = StringToSqlXml(reply.PickupDataXml);
			warnings = reply.Warnings;
			webServiceUrl = reply.WebServiceUrl;
			requestString = reply.RequestString;
			responseString = reply.ResponseString;
			additionalString = reply.AdditionalString;
			additionalContentXml = StringToSqlXml(reply.AdditionalContentXml);
		}

		/// <summary>
		/// Like the shipment error builder, but the row carries no stack trace, because only
		/// severity, notifications and warnings are set.
		/// </summary>
		private static List<ShipmentPickupReply> BuildUnhandledPickupExceptionResult(Exception e)
		{
			var wae = e as WebApiException;
			if (wae != null)
			{
				return new List<ShipmentPickupReply>()
				{
					new ShipmentPickupReply()
					{
						HighestSeverity = "ERROR",
						Notifications = wae.Error.ExceptionMessage,
						Warnings = wae.Error.ExceptionType
					}
				};
			}
			else
			{
				return new List<ShipmentPickupReply>()
				{
					new ShipmentPickupReply()
					{
						HighestSeverity = "ERROR",
						Notifications = e.Message,
						Warnings = e.GetType().Name
					}
				};
			}
		}

		/// <summary>
		/// Unlike the other functions, this sends a POST body instead of a query string and always
		/// returns exactly one row, whether the call succeeds or fails.
		/// </summary>
		[SqlFunction(FillRowMethodName = "FillShipmentRoutingReplyRow", TableDefinition = @"
			ResponseStatus nvarchar(50), 
			ResponseMessage nvarchar(max), 
			ErrorType nvarchar(50),
			Info1 nvarchar(50),
			Info2 nvarchar(50),
			Info3 nvarchar(50),
			Info4 nvarchar(50),
			Info5 nvarchar(50),
			Info6 nvarchar(50),
			Info7 nvarchar(50),
			Info8 nvarchar(50),
			Info9 nvarchar(50),
			Info10 nvarchar(50),
			Info11 nvarchar(50),
			Info12 nvarchar(50),
			Info13 nvarchar(50),
			Info14 nvarchar(50),
			Info15 nvarchar(50),
			InfoLarge1 nvarchar(150),
			InfoLarge2 nvarchar(150),
			InfoLarge3 nvarchar(150),
			InfoLarge4 nvarchar(150),
			InfoLarge5 nvarchar(150)
")]
		public static IEnumerable CheckShipmentRouting(string baseServiceUrl, string carrierName, int clientID, int orgUnitID, int routingTypeID, SqlXml shipmentData, bool isTest)
		{
			// Assigned on both the success and the failure path, so the list built at the end
			// always holds one reply object.
			ShipmentRoutingReply reply = null;

			try
			{
				UriBuilder builder = new UriBuilder(baseServiceUrl);

				if (!builder.Path.EndsWith("/"))
				{
					builder.Path += "/";
				}

				builder.Path += "Carrier/CheckShipmentRouting";

				// A SqlXml can be a C# null or a SQL NULL; both are sent as a null shipmentData
				// rather than reading Value, which would throw on a SQL NULL.
				string shipmentDataXml = shipmentData == null || shipmentData.IsNull ? null : shipmentData.Value;

				// The anonymous object's property names (carrierName, clientID, orgUnitID,
				// routingTypeID, shipmentData, isTest) are the field names posted, so renaming a
				// property here changes what the service receives.
				reply = RestApi.Post<ShipmentRoutingReply>(builder.Uri, new
				{
					carrierName,
					clientID,
					orgUnitID,
					routingTypeID,
					shipmentData = shipmentDataXml,
					isTest
				});
			}
			catch (Exception e)
			{
				reply = BuildUnhandledRoutingExceptionResult(e);
			}

			// Wrapping the single reply lets SQL Server enumerate it through
			// FillShipmentRoutingReplyRow like any other table-valued result.
			return new List<ShipmentRoutingReply>() { reply };
		}

		/// <summary>
		/// Out parameters pair by position with the inline TableDefinition on CheckShipmentRouting,
		/// not with a shared constant, so both lists must be edited together.
		/// </summary>
		public static void FillShipmentRoutingReplyRow(
			object rowObject,
			out SqlString responseStatus,
			out SqlString responseMessage,
			out SqlString errorType,
			out SqlString info1,
			out SqlString info2,
			out SqlString info3,
			out SqlString info4,
			out SqlString info5,
			out SqlString info6,
			out SqlString info7,
			out SqlString info8,
			out SqlString info9,
			out SqlString info10,
			out SqlString info11,
			out SqlString info12,
			out SqlString info13,
			out SqlString info14,
			out SqlString info15,
			out SqlString infoLarge1,
			out SqlString infoLarge2,
			out SqlString infoLarge3,
			out SqlString infoLarge4,
			out SqlString infoLarge5)
		{
			ShipmentRoutingReply reply = (ShipmentRoutingReply)rowObject;

			responseStatus = reply.ResponseStatus;
			responseMessage = reply.ResponseMessage;
			errorType = reply.ErrorType;
			info1 = reply.Info1;
			info2 = reply.Info2;
			info3 = reply.Info3;
			info4 = reply.Info4;
			info5 = reply.Info5;
			info6 = reply.Info6;
			info7 = reply.Info7;
			info8 = reply.Info8;
			info9 = reply.Info9;
			info10 = reply.Info10;
			info11 = reply.Info11;
			info12 = reply.Info12;
			info13 = reply.Info13;
			info14 = reply.Info14;
			info15 = reply.Info15;
			infoLarge1 = reply.InfoLarge1;
			infoLarge2 = reply.InfoLarge2;
			infoLarge3 = reply.InfoLarge3;
			infoLarge4 = reply.InfoLarge4;
			infoLarge5 = reply.InfoLarge5;
		}

		/// <summary>
		/// The routing error row sets only status, message and error type; all Info columns are
		/// left unset.
		/// </summary>
		private static ShipmentRoutingReply BuildUnhandledRoutingExceptionResult(Exception e)
		{
			var wae = e as WebApiException;

			if (wae != null)
			{
				return new ShipmentRoutingReply()
				{
					ResponseStatus = "ERROR",
					ResponseMessage = wae.Error.ExceptionMessage,
					ErrorType = wae.Error.ExceptionType
				};
			}
			else
			{
				return new ShipmentRoutingReply()
				{
					ResponseStatus = "ERROR",
					ResponseMessage = e.Message,
					ErrorType = e.GetType().Name
				};
			}
		}

		/// <summary>
		/// Lists carrier branches for a country. countryID is a string, and its ToString call
		/// throws when it is null, which turns into a SQL error.
		/// </summary>
		[SqlFunction(FillRowMethodName = "FillBranchDataResultRow", TableDefinition = BranchDataResultDefinition)]

		public static IEnumerable GetBranchDataByCountry(string baseServiceUrl, string carrierName, int clientID, int orgUnitID, string countryID, bool isTest, string debugFolderPath)
		{
			try
			{
				UriBuilder builder = new UriBuilder(baseServiceUrl);
				if (!builder.Path.EndsWith("/"))
				{
					builder.Path += "/";
				}

				builder.Path += "Carrier/BranchData";
				// Same query pattern as the shipment calls, with countryID in place of shipmentID.
				var selleNexNewQuery = String.Format("carrierName={0}&clientID={1}&orgUnitID={2}&countryID={3}&isTest={4}&debugFolderPath={5}", Uri.EscapeDataString(carrierName),
						Uri.EscapeDataString(clientID.ToString(CultureInfo.InvariantCulture)),
						Uri.EscapeDataString(orgUnitID.ToString(CultureInfo.InvariantCulture)),
						Uri.EscapeDataString(countryID.ToString(CultureInfo.InvariantCulture)),
						Uri.EscapeDataString(isTest.ToString()),
						Uri.EscapeDataString(debugFolderPath ?? ""));

				builder.Query = selleNexNewQuery;

				return RestApi.GetList<BranchDataReply>(builder.Uri);

			}
			catch (Exception e)
			{
				return BuildUnhandledBranchDataExceptionResult(e);
			}
		}

		/// <summary>
		/// pac, longitude and latitude are non-nullable .NET types, so these columns always receive
		/// a value from the reply and cannot be SQL NULL through this path.
		/// </summary>
		public static void FillBranchDataResultRow(
			object rowObject,
			out SqlString branchKey,
			out SqlString longname,
			out SqlString name1,
			out SqlString name2,
			out SqlString name3,
			out SqlString branchType,
			out long pac,
			out SqlString countryCode,
			out SqlString provinceCode,
			out SqlString postalCode,
			out SqlString city,
			out SqlString street,
			out SqlString streetNumber,
			out SqlString openingHourFormatted,
			out SqlString phone,
			out SqlString mobile,
			out SqlString email,
			out double longitude,
			out double latitude,
			out SqlString branchNumber,
			out SqlString airlineDistance,
			out SqlXml branchDataXml)
		{
			// The cast holds because GetBranchDataByCountry only yields BranchDataReply objects;
			// its failure path throws instead of yielding rows.
			BranchDataReply reply = (BranchDataReply)rowObject;

			branchKey = reply.BranchKey;
			longname = reply.Longname;
			name1 = reply.Name1;
			name2 = reply.Name2;
			name3 = reply.Name3;
			branchType = reply.BranchType;
			pac = reply.PAC;
			countryCode = reply.CountryCode;
			provinceCode = reply.ProvinceCode;
			postalCode = reply.PostalCode;
			city = reply.City;
			street = reply.Street;
			streetNumber = reply.StreetNumber;
			openingHourFormatted = reply.OpeningHourFormatted;
			phone = reply.Phone;
			mobile = reply.Mobile;
			email = reply.Email;
			longitude = reply.Longitude;
			latitude = reply.Latitude;
			branchNumber = reply.BranchNumber;
			airlineDistance = reply.AirlineDistance;
			branchDataXml = StringToSqlXml(reply.BranchDataXml);
		}

		/// <summary>
		/// Branch rows have no severity column, so a failed lookup is rethrown as a SQL error
		/// rather than returned as an empty list, which would look like a country with no
		/// branches. For a WebApiException, the server-side type and message are reported.
		/// </summary>
		private static List<BranchDataReply> BuildUnhandledBranchDataExceptionResult(Exception e)
		{
			var wae = e as WebApiException;
			if (wae != null)
			{
				throw new Exception(wae.Error.ExceptionType + ": " + wae.Error.ExceptionMessage, e);
			}
			else
			{
				throw new Exception(e.GetType().Name + ": " + e.Message, e);
			}
		}



		/// <summary>
		/// Turns reply text into a SqlXml for the xml columns. A null or empty string returns a C#
		/// null instead of parsing; otherwise the text is read through an XmlTextReader wrapped
		/// around a StringReader.
		/// </summary>
		public static SqlXml StringToSqlXml(string s)
		{
			if (string.IsNullOrEmpty(s))
			{
				return null;
			}
			else
			{
				using (StringReader stringReader = new StringReader(s))
				{
					using (XmlTextReader xmlTextReader = new XmlTextReader(stringReader))
					{
						// With no resolver, the reader does not fetch external resources
						// referenced by the reply's XML, such as DTDs or entities.
						xmlTextReader.XmlResolver = null;
						return new SqlXml(xmlTextReader);
					}
				}
			}
		}

	}
}
