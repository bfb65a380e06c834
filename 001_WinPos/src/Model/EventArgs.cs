using System;
using System.Collections.Generic;
using WinPos.Model.Entities;
using WinPos.Model.Enum;

namespace WinPos.Model
{
	/// <summary>
	/// Carries the result of a command processed by the server side. The data is passed as given
	/// and may be null.
	/// </summary>
	public class ServerCheckResponceEventArgs : System.EventArgs
	{
		public ServerCheckResponceEventArgs(CheckResponce data)
		{
			Data = data;
		}

		/// <summary>
		/// Описание - Результат обработки/выполнения команды/запроса
		/// </summary>
		public CheckResponce Data { get; set; }
	}

	/// <summary>
	/// Raised for a receipt handled by the printer side; Check has no default and may be null.
	/// </summary>
	public class PrinterChechResponceEventArgs : EventArgs
	{
		public Check Check { get; set; }
	}
	/// <summary>
	/// Carries a command for the printer side; Command has no default.
	/// </summary>
	public class PrinterCommandEventArgs : EventArgs
	{
		public Command Command { get; set; }
	}

	/// <summary>
	/// Result of checking one marking code. Id ties the result to its request, ErrorCode and
	/// ErrorDescription describe a failed check.
	/// </summary>
	public class CheckMarkEventArgs : EventArgs
	{
		public long Id { get; set; }
		public Mark Mark { get; set; }
		public string ErrorDescription { get; set; }
		public int ErrorCode { get; set; }
	}

	/// <summary>
	/// Carries only the receipt id, so handlers must look up the receipt themselves.
	/// </summary>
	public class FiscalEvent : EventArgs
	{
		public long CheckId { get; set; }
	}

	/// <summary>
	/// Values are fixed at construction and have private setters; a stop is treated as automatic
	/// unless false is passed.
	/// </summary>
	public class StopEvent : EventArgs
	{
		public string Description { get; private set; }
		public bool IsAutomaticError { get; private set; }

		/// <summary>
		/// Callers that omit the flag report an automatic error.
		/// </summary>
		public StopEvent(string description, bool isAutomaticError = true)
		{
			Description = description;
			IsAutomaticError = isAutomaticError;
		}
	}

	/// <summary>
	/// Device settings travel as a single string together with the serial number of the device they
	/// belong to.
	/// </summary>
	public class DeviceSettingsChangedEventArgs : EventArgs
	{
		public string DeviceSettings { get; set; }
		public string SerialNumber { get; set; }
	}

	/// <summary>
	/// Mode change outcome; Description explains the error when HaveError is set.
	/// </summary>
	public class ModeArgs : EventArgs
	{
		public bool HaveError { get; set; }

		public string Description { get; set; }
	}

	public class ErrorArgs : EventArgs
	{
		/// <summary>
		/// IsFatal separates errors that should stop work from those that only need reporting.
		/// </summary>
		public bool IsFatal { get; set; }

		public string Description { get; set; }
	}

	/// <summary>
	/// Событие вызова метода RPC
	/// </summary>
	public class RpcEventArgs : System.EventArgs
	{
		/// <summary>
		/// Идентификатор команды
		/// </summary>
		public int Id { get; set; }

		/// <summary>
		/// Описание команды
		/// </summary>
		public Object Defenition { get; set; }

		/// <summary>
		/// Входные параметры
		/// </summary>
		public string Data { get; set; }

		/// <summary>
		/// Вызываемый метод
		/// </summary>
		public string Method { get; set; }

		/// <summary>
		/// Кому предназначено
		/// </summary>
		public string TargetPos { get; set; }
	}

	/// <summary>
	/// Аргументы события RPC
	/// </summary>
	public class RpcCommandEvent : EventArgs
	{
		/// <summary>
		/// Команда фискализации
		/// </summary>
		public Command Command { get; set; }

		/// <summary>
		/// Кому предназначено
		/// </summary>
		public string TargetPos { get; set; }
	}

	/// <summary>
	/// Результат выполения RPC команды
	/// </summary>
	public class RpcEventResultArgs : System.EventArgs
	{
		/// <summary>
		/// Данные ответа
		/// </summary>
		public Object Data { get; set; }
	}

	/// <summary>
	/// One object carries every general setting, so a handler receives all values even when only
	/// one changed.
	/// </summary>
	public class SettingsChangesEventArgs : EventArgs
	{
		/// <summary>
		/// Разрешено
		/// </summary>
		public bool IsEnabled { get; set; }

		/// <summary>
		/// Порт
		/// </summary>
		public int Port { get; set; }

		/// <summary>
		/// IP
		/// </summary>
		public string Ip { get; set; }

		/// <summary>
		/// Свернуть при запуске
		/// </summary>
		public bool IsMinimizedOnStartup { get; set; }

		/// <summary>
		/// Печать электронных документов с компьюетра
		/// </summary>
		public bool IsElectronicSessionDocuments { get; set; }

		/// <summary>
		/// Разбивать строки при различии в количестве
		/// </summary>
		public bool SplitPositionWhenAmountIsDifferent { get; set; }

		/// <summary>
		/// Возвращать ошибку, если маркировочный код неверен
		/// </summary>
		public bool RaiseErrorOnInvalidMarking { get; set; }

		/// <summary>
		/// Закрыть смену после X чеков
		/// </summary>
		public bool IsCountCheckToCloseShift { get; set; }

		/// <summary>
		/// Количество чеков, после которых закрывается смена
		/// </summary>
		public int CountCheckToCloseShift { get; set; }
	}

	/// <summary>
	/// CloseTime is nullable, so a schedule can be switched on without a time; handlers should
	/// check both values.
	/// </summary>
	public class SheduleSettingsEventArgs : EventArgs
	{
		/// <summary>
		/// Включить перерыв
		/// </summary>
		public bool UseShedule { get; set; }

		/// <summary>
		/// Время перерыва
		/// </summary>
		public DateTime? CloseTime { get; set; }
	}

	/// <summary>
	/// Reports the current session state of the cash register.
	/// </summary>
	public class SessionStatusEventArgs : EventArgs
	{
		/// <summary>
		/// Статус ККМ
		/// </summary>
		public KkmSessionStatus Status { get; set; }
	}

	/// <summary>
	/// Text for a short pop-up notice, set once in the constructor.
	/// </summary>
	public class BalloonEventArgs : System.EventArgs
	{
		/// <summary>
		/// Информация
		/// </summary>
		public string Info { get; set; }

		public BalloonEventArgs(string info)
		{
			Info = info;
		}
	}

	public class ProgressEventArgs : System.EventArgs
	{
		/// <summary>
		/// Прогресс
		/// </summary>
		public int Progress { get; set; }

		/// <summary>
		/// The value is passed through as given; no range is enforced here.
		/// </summary>
		public ProgressEventArgs(int progress)
		{
			Progress = progress;
		}
	}

	/// <summary>
	/// Carries the exception caught while building a report.
	/// </summary>
	public class ErorrReportEventArgs : System.EventArgs
	{
		/// <summary>
		/// Вызванное исключение
		/// </summary>
		public Exception Exception { get; set; }

		public ErorrReportEventArgs(Exception exception)
		{
			Exception = exception;
		}
	}

	/// <summary>
	/// Files produced by a finished report; the list may be null when unset.
	/// </summary>
	public class FinishedReportEventArgs : System.EventArgs
	{
		/// <summary>
		/// Список файлов
		/// </summary>
		public List<string> Files { get; set; }
	}

	/// <summary>
	/// Reports whether the new settings were applied.
	/// </summary>
	public class SettingsAppliedArgs : EventArgs
	{
		/// <summary>
		/// Признак успешного применения настроек
		/// </summary>
		public bool Success { get; set; }
	}
}
