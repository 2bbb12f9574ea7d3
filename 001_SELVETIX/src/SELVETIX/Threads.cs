/*
 * Runs the device's background work on three worker threads: one polls peripheral instruments and
 * computes pens, events and relays, one emulates setpoint and channel values and decides when
 * recording is on, and one writes data blocks to the archive. StartThreads launches them with a
 * one-second uptime timer and a supervisory timer. That timer restarts ended workers and reboots
 * the device through the watchdog when a worker stops refreshing its ItsAlive flag. Workers loop
 * while their tRunning flag holds and clear their Thread field on exit, which StopThreads waits
 * for. ReceivedParcelAnalize answers requests from the external serial port.
 */
using System;
using System.Threading;
using SELVETIX.Variables;

namespace SELVETIX
{
    /// <summary>
    /// Has only static members: the shared Device and the timer and thread handles, so there is one
    /// set of workers per process. The three worker loops and the search copy Threads.Device into a
    /// local variable when they start. The two timer classes keep their own Device field, which the
    /// start methods assign.
    /// </summary>
    public class Threads
    {
        // таймер для контроля внешних процессов
        public static System.Threading.Timer WatchDog_interface;

        // таймер для контроля времени
        public static System.Threading.Timer ThreadControl_interface;
        /// <summary>
        /// Fires every second to advance ThreadControlThread.SecsFromStart. StartThreads creates it
        /// once, and none of the stop methods dispose it, so the uptime count keeps running through
        /// stops and device searches.
        /// </summary>
        public static System.Threading.Timer SecsFromStart_interface;

        // потоки для измерений и вычислений
        public static System.Threading.Thread FindPeriferals_interface;
        /// <summary>
        /// These thread fields, like FindPeriferals_interface above, are non-null from the start of
        /// their thread until its Work method ends and sets the field back to null. StartThreads
        /// and ThreadControlThread test for null so that a worker is not started twice. StopThreads
        /// polls for null to learn that a worker has actually finished.
        /// </summary>
        public static System.Threading.Thread PenEmul_interface;
        public static System.Threading.Thread General_interface;
        public static System.Threading.Thread Arhivation_interface;

        /// <summary>
        /// Must be assigned before StartThreads, StartWatchDog or a device search, because they
        /// dereference it without a null check. ReceivedParcelAnalize is the only method here that
        /// tolerates null; it ignores input until Device is set.
        /// </summary>
        public static DeviceVariables Device;
        #region <<< О Б Щ А Я   П Р О Ц Е Д У Р А >>>
        // обработчик запроса со стороны внешних устройств
        private static bool RefreshDevTreeEnable;
        /// <summary>
        /// Handles a received-data event from the external serial port; sender is cast to COM_port
        /// throughout, so it must be one. For MODBUS it checks and answers one frame. For the ASCII
        /// protocol it drains the buffered requests, answering each, until none is left or a
        /// request ends the loop early. Nothing is answered while ExtDevEn is nonzero, because the
        /// device is then polling external MODBUS devices itself in General_thread.
        /// </summary>
        public unsafe static void ReceivedParcelAnalize(Object sender, PortInputEventArgs e)
        {
            // Analizatorov is first filled by ReqestAnalize and then reused to hold the parsed new
            // address (case 0x21) or the baud index (case 0x22).
            byte Analizatorov = 0;
            byte Type = 0;
            string Device_Address = "";
            string DevRq = "";
            string Tag_Id = "";
            string Data = "";
            string Parcel1 = "";
            int idx = 0;
            // Events that arrive before Device is assigned are dropped without reading the port.
            if (Device == null)
            {
                return;
            }
            try
            {
                // With ExtDevEn nonzero the device acts as a poller of external devices (see
                // General_thread), so requests arriving here are not answered and the receive
                // buffer is left as it is.
                if (Device.ExtDevEn != 0)
                {
                    return;
                }
                // Because the receive buffer is cleared rather than kept, requests that arrive
                // while a project loads are discarded and are not answered once loading ends.
                if (Device.ITsLoadPrjNow) // идет обработка данных проекта - не обрабатываем ответные запросы...
                {
                    // заявка не обработана - закрываем выходной канал...
                    ((COM_port)sender).ClrRxBuffer();
                    return;
                }
                // The exchange pin is raised here and lowered after the protocol switch, marking
                // the time spent handling the request.
                if (Device.DevGPIO != null)
                {
                    Device.DevGPIO.Pin_GPIO_Set(Device.GPIO_exchange_pin);
                }
                // Only MODBUS and ZalvorioASCII are handled. For any other protocol value the
                // switch does nothing and only the pin is toggled.
                switch (Device.OutCOM_Protocol)
                {
                    case ProtocolType.MODBUS: // PROTOCOL_MODBUS
                        // RECIEVE returns the raw frame bytes. A null result means nothing usable
                        // was read, and the method returns.
                        byte[] ab_array=((COM_port)sender).RECIEVE();
                        if(ab_array==null) return;
                        // A frame needs more than four bytes (address, function, data and two CRC
                        // bytes) and must begin with this device's address. Frames addressed to
                        // other stations are ignored without a reply.
                        if ((ab_array.Length > 4) && (ab_array[0] == Device.DevAddress))
                        {
                            // fixed pins the array so that CRC16Table can read it through a
                            // pointer while the garbage collector cannot move it.
                            fixed (byte* pr = ab_array)
                            {
                                // The CRC is computed over every byte except the last two, which
                                // carry the CRC the sender computed.
                                ushort ERR_Calc = ((COM_port)sender).CRC16Table((ushort)(ab_array.Length - 2), pr);
                                // The received CRC arrives low byte first. For example, trailing
                                // bytes 0x34 then 0x12 are assembled as 0x12 << 8 | 0x34 = 0x1234,
                                // which is then compared with the computed value.
                                ushort ERR_Sum = Convert.ToUInt16(ab_array[ab_array.Length - 1]);
                                ERR_Sum <<= 8;
                                ERR_Sum |= ab_array[ab_array.Length - 2];
                                // On a mismatch, break leaves the whole protocol switch, so no
                                // reply is sent and execution goes on to lower the exchange pin.
                                if (ERR_Calc != ERR_Sum) break;
                            }
                            // ModbusAnswer builds the complete reply frame from the validated
                            // request. The reply goes back out on the same port the request came
                            // in on.
                            byte[] bb_array = Device.ModbusAnswer(ab_array);
                            // заявка обработана - выдаем ответ...
                            ((COM_port)sender).TRANSMIT(bb_array);
                        }
                        break;
                    case ProtocolType.ZalvorioASCII:
                        // Runs once per buffered request. A break at this level (no data, blocked,
                        // unrecognised, type query, or zero analyser field) ends the whole loop
                        // and leaves any further buffered requests for the next event. A break
                        // inside the inner switch only finishes building Data, which is then sent
                        // at the bottom of the loop.
                        while (true)
                        {
                            // ReceiveExt returns the next request addressed to DevAddress, or an
                            // empty string once none remains.
                            Parcel1 = ((COM_port)sender).ReceiveExt(Device.DevAddress);
                            if (Parcel1 == "")
                            {
                                break; // нет принятых данных
                            }
                            // RefreshDevTreeEnable is true from StopThreads or StopThreads_fast
                            // until the next StartThreads, so it covers stopped workers and a
                            // running device search. During that time each request gets the
                            // blocked-operation code and the loop ends.
                            if (RefreshDevTreeEnable)
                            {
                                Parcel1 = "!" + Device.DevAddress + ";$" + ((byte)ErrorCode.BLOCKED_OPERATION_ERROR) + ";"; // !A;$C103;
                                ((COM_port)sender).Transmit(Parcel1);
                                break;
                            }
                            // ReqestAnalize splits the request into its fields through the ref
                            // parameters. A zero return means the text is not a valid request, and
                            // it is dropped without a reply.
                            if (((COM_port)sender).ReqestAnalize(Parcel1, ref Analizatorov, ref Type, ref Device_Address, ref DevRq, ref Tag_Id) == 0) // распознаем запрос
                            {
                                break;
                            }
                            // Type 0 is a query for the device type. The reply carries Device.Type
                            // and the loop stops, even if more requests are buffered.
                            if (Type == 0)
                            {
                                ((COM_port)sender).Transmit("!" + Device.DevAddress + ";" + Device.Type + ";"); // Отвечаем типом прибора...
                                break; // завершение обработки
                            }
                            // A zero analyser field means the request is not accepted. Nothing is
                            // sent and the loop stops.
                            if (Analizatorov == 0)
                            {
                                break; // заявка не принята закрываем выходной канал
                            }

                            // Every reply below starts with '!', the current address and ';'. Each
                            // case then appends either a value or '$' plus an error code, followed
                            // by ';'.
                            Data = "!" + Device.DevAddress + ";"; // начало для ответа

                            // Type selects the command: 1 reads a pen value, 0x20 answers a link
                            // check, 0x21 changes the device address, 0x22 changes the baud rate,
                            // 37 reads and 38 writes a parameter. Anything else gets an error
                            // code.
                            switch (Type)
                            {
                                #region MISCELLANEOUS DDE REQUESTS
                                case 1: // Перо
                                    try
                                    {
                                        // Device_Address carries the pen index in this command. A
                                        // non-numeric value throws, and the catch answers with the
                                        // conversion error code.
                                        idx = System.Convert.ToInt32(Device_Address); // Перо
                                        // An index at or beyond Pen.Count gets the no-such-element
                                        // code. For example, with three pens index 3 is rejected,
                                        // while 0 to 2 return that pen's tValue.
                                        if (idx < Device.Pen.Count)
                                        {
                                            Data += ((PenClass)Device.Pen[idx]).tValue + ";";
                                        }
                                        else
                                        {
                                            Data += "$" + ((byte)ErrorCode.NO_SUCH_ELEMENT_ERROR) + ";"; // такого элемента нет
                                        }
                                    }
                                    catch
                                    {
                                        Data += "$" + ((byte)ErrorCode.CANT_CONVERT_PARAMETER_ERROR) + ";"; // $0B- невозможно преобразовать параметр
                                    }
                                    break;
                                case 0x20: // Связь
                                    Data += "1;"; // ответ на запрос связи (не ноль) - serial ID number имя прибора...
                                    break;
                                case 0x21: // ? Изменение адреса инструмента...
                                    try
                                    {
                                        // The new address arrives in Device_Address.
                                        // Convert.ToByte throws for non-numeric text and for
                                        // values outside 0..255, such as "300", and the catch
                                        // replies with the conversion error code.
                                        Analizatorov = System.Convert.ToByte(Device_Address);
                                    }
                                    catch
                                    {
                                        Data += "$" + ((byte)ErrorCode.CANT_CONVERT_PARAMETER_ERROR) + ";"; // $0B- невозможно преобразовать параметр
                                        break; // запрос обработан, можно выдать ответ...
                                    }
                                    // Only addresses 1 to 240 are accepted. Values such as "0" or
                                    // "241" convert to bytes but still get the out-of-range code.
                                    if ((Analizatorov < 1) || (Analizatorov > 240))
                                    {
                                        Data += "$" + ((byte)ErrorCode.PARAMETER_VALUE_OUT_OF_RANGE_ERROR) + ";";
                                    }
                                    else
                                    {
                                        // Data was built before this assignment, so the
                                        // confirmation still carries the old address. Later
                                        // requests must use the new one.
                                        Device.DevAddress = Analizatorov;
                                        Data += "$0;"; // ответ если команда выполнена без ошибки...
                                    }
                                    break;
                                case 0x22: // смена скорости обмена
                                    try
                                    {
                                        // Here Device_Address holds a baud-rate index rather than
                                        // an address. Conversion errors are answered as in case
                                        // 0x21.
                                        Analizatorov = System.Convert.ToByte(Device_Address);
                                    }
                                    catch
                                    {
                                        Data += "$" + ((byte)ErrorCode.CANT_CONVERT_PARAMETER_ERROR) + ";"; // $0B- невозможно преобразовать параметр
                                        break; // запрос обработан, можно выдать ответ...
                                    }
                                    // Indices 0 to 9 are accepted. Which rate each index selects
                                    // is decided inside Set_OutCOM_BaudRate.
                                    if (Analizatorov > 9)
                                    {
                                        Data += "$" + ((byte)ErrorCode.PARAMETER_VALUE_OUT_OF_RANGE_ERROR) + ";";
                                    }
                                    else
                                    {
                                        Data += "$0;"; // ответ если команда выполнена без ошибки...

                                        // The confirmation goes out at the old rate before the
                                        // switch. The port object is locked for the send, as the
                                        // other senders in this file do.
                                        lock (((COM_port)sender)) ((COM_port)sender).Transmit(Data); // выдаем ответ...

                                        // The rate changes only after this pause, so a reply still
                                        // leaving the port is not cut off by the switch.
                                        Thread.Sleep(500); // задержка для правильной передачи

                                        // устанавливаем новую скорость...
                                        Device.Set_OutCOM_BaudRate(Analizatorov);

                                        // Returning here skips the Transmit at the bottom of the
                                        // loop, so the reply is not sent twice. No further
                                        // buffered requests are read at the old rate.
                                        return;
                                    }
                                    break;
                                case 38:
                                    // ComWritePar performs the write named by Device_Address with
                                    // the value in DevRq. The text it returns is appended after
                                    // the reply prefix.
                                    Data += Device.ComWritePar(Device_Address, DevRq);
                                    break; // Команды записи
                                case 37:
                                    // ComReadPar looks up the parameter named by Device_Address.
                                    // Its returned text is appended after the reply prefix.
                                    Data += Device.ComReadPar(Device_Address);
                                    break; // Команды чтения
                                default:
                                    // An unknown type still gets a reply, carrying the run-time
                                    // error code, so the requester is not left waiting.
                                    Data += "$" + ((byte)ErrorCode.RUN_TIME_OR_OTHER_ERROR) + ";"; // неизвестная Dde команда
                                    break;
                                #endregion
                            }
                            ((COM_port)sender).Transmit(Data); // выдаем ответ...
                        }
                        break;
                }
                // Reached after a normal pass through either protocol branch; the exchange pin
                // goes low again here.
                if (Device.DevGPIO != null)
                {
                    Device.DevGPIO.Pin_GPIO_Clr(Device.GPIO_exchange_pin);
                }
            }
            catch (Exception err)
            {
                // Any exception while parsing or replying is reported through the error event, and
                // the request is abandoned.
                Variables.Constants_Enums.SetErrorEvent(null, new ErrorEventArgs("Ошибка разбора запроса внешнего СОМ-порта: " + err.Message, 0));
                return;
            }
        }
        #endregion

        #region <<< API - П Р О Ц Е Д У Р Ы >>>
        #region <<< ПРОВЕДЕНИЕ ОБЩЕГО ПОИСКА УСТРОЙСТВ >>>
        /// <summary>
        /// The search thread stops every worker and may wait about a minute for each one, so the
        /// search runs on its own thread rather than the caller's.
        /// </summary>
        public static void StartFindThread()
        {
            // Only one search runs at a time. The field is reset to null when the search thread
            // ends.
            if (Threads.FindPeriferals_interface == null)
            {
                Threads.FindPeriferals_interface = new Thread(new ThreadStart(FindPeriferalsThread.Work));
                Threads.FindPeriferals_interface.Start();
            }
        }
        #endregion
        #region <<< З А П У С К   П О Т О К О В >>>
        /// <summary>
        /// Apart from the TCP listener, which is started on every call, each part is started only
        /// if its field is null. Calling this again after a partial or failed stop therefore does
        /// not create duplicate workers or timers.
        /// </summary>
        public static void StartThreads()
        {
            // Clears the flag that makes ReceivedParcelAnalize refuse ASCII requests, so external
            // requests are answered again.
            Threads.RefreshDevTreeEnable = false;

            if (Threads.SecsFromStart_interface == null)
            {
                // With a due time of 0 and a period of 1000 ms, the uptime counter starts at once
                // and advances once per second.
                SecsFromStart_interface = new System.Threading.Timer(ThreadControlThread.SecsFromStartCounter, null, 0, 1000); // каждую секнду
            }
            // пуск потока опроса устройств и сохранения...
            if ((Threads.General_interface == null) && (Threads.Device.COM != null))
            {
                // The polling worker is created only when the internal COM port exists. Otherwise
                // the else branch reports that polling could not be started.
                Threads.General_interface = new Thread(new ThreadStart(General_thread.Work));
                // The port is assigned before Start. The polling loop and the helpers
                // WriteParameters, ReadParameters, DirectExchange and ReadParcel all send through
                // General_thread.Port, and the helpers return failure while it is null.
                General_thread.Port = Threads.Device.COM;
                // AboveNormal priority favours polling and computation over the emulation and
                // archive threads, which keep the default Normal priority.
                Threads.General_interface.Priority = ThreadPriority.AboveNormal;
                Threads.General_interface.Start();
            }
            else
            {
                Variables.Constants_Enums.SetErrorEvent(null, new ErrorEventArgs("Поток опроса устройств в/в не запущен. Порт недоступен.", 0));
            }
            // пуск потока эмуляции данных для перьев и уставок
            if (Threads.PenEmul_interface == null)
            {
                // The emulation worker is started whether or not emulation is enabled, because it
                // also decides the recording flags and refreshes the screen saver and the reports.
                Threads.PenEmul_interface = new Thread(new ThreadStart(PenEmulThread.Work));
                Threads.PenEmul_interface.Start();
            }
            // пуск потока архивации данных
            if (Threads.Arhivation_interface == null)
            {
                // The archive worker is started unconditionally. It writes data blocks and checks
                // the storage size.
                Threads.Arhivation_interface = new Thread(new ThreadStart(ArhivationThread.Work));
                Threads.Arhivation_interface.Start();
            }
            
            if (ThreadControl_interface == null)
            {
                // ThreadControlThread keeps its own Device reference, which is set here before its
                // timer can fire.
                ThreadControlThread.Device=Device;
                // The supervisor restarts absent workers by itself, which is why StopThreads
                // disposes this timer before asking the workers to stop.
                ThreadControl_interface = new System.Threading.Timer(ThreadControlThread.Work, null, 10000, 100000); // через 10 секунд запуск, период 100 секунд
            }

            // The listener is started on every call to this method. StopThreads stops it before
            // waiting for the workers to end.
            Device.NetAdapter.StartNewTcpListener();
        }

        // Останов потоков 
        public static bool StopThreads()
        {
            // The supervisory timer is disposed first. Otherwise ThreadControlThread.Work could
            // see the worker fields turn null during the stop and start new workers.
            if (ThreadControl_interface != null)
            {
                ThreadControl_interface.Dispose();
                ThreadControl_interface = null;
            }
            
            // From here on, ASCII requests on the external port get the blocked-operation reply
            // until StartThreads clears the flag.
            Threads.RefreshDevTreeEnable = true;

            // Clearing the flags only requests a stop. Each worker tests its flag in its loop and,
            // once it leaves the loop, sets its Thread field to null.
            General_thread.tRunning = false;
            PenEmulThread.tRunning = false;
            ArhivationThread.tRunning = false;

            // If the listener cannot be stopped, the method returns false at once, even though the
            // workers have already been told to stop. FindPeriferalsThread then calls StartThreads
            // to bring them back.
            if (!Device.NetAdapter.StopTcpListener()) return false;

            int i = 0;
            // Each worker field is polled every 100 ms, one worker after another. More than 600
            // polls (about 60 seconds) for any single worker counts as failure, so the three waits
            // can add up to about three minutes.
            while (Threads.General_interface != null)
            {
                Thread.Sleep(100);
                i++;
                if (i > 600) return false;
            }
            i = 0;
            while (Threads.PenEmul_interface != null)
            {
                Thread.Sleep(100);
                i++;
                if (i > 600) return false;
            }
            i = 0;
            while (Threads.Arhivation_interface != null)
            {
                Thread.Sleep(100);
                i++;
                if (i > 600) return false;
            }
            // True means all three workers have cleared their fields. The uptime and watchdog
            // timers are still running.
            return true;
        }
        /// <summary>
        /// Requests the same stop as StopThreads: it disposes the supervisor and blocks ASCII
        /// requests. It neither stops the TCP listener nor waits, so the only way to see that the
        /// workers have ended is to check their Thread fields for null.
        /// </summary>
        public static void StopThreads_fast()
        {
            if (ThreadControl_interface != null)
            {
                ThreadControl_interface.Dispose();
                ThreadControl_interface = null;
            }
            
            Threads.RefreshDevTreeEnable = true;

            General_thread.tRunning = false;
            PenEmulThread.tRunning = false;
            ArhivationThread.tRunning = false;
        }
        /// <summary>
        /// Disposes only the supervisory timer and stops the TCP listener, ignoring the listener's
        /// result. The workers and the blocking flag are left untouched.
        /// </summary>
        public static void TESTStopThreads_fast()
        {
            // останов таймера управления потоками
            if (ThreadControl_interface != null)
            {
                ThreadControl_interface.Dispose();
                ThreadControl_interface = null;
            }
            Device.NetAdapter.StopTcpListener();
        }
        /// <summary>
        /// Asks only the emulation and archive workers to stop; the polling worker, the supervisor
        /// and the listener keep running. While the supervisor is active, it starts either worker
        /// again once that worker's field is null.
        /// </summary>
        public static void TEST2StopThreads_fast()
        {
            PenEmulThread.tRunning = false;
            ArhivationThread.tRunning = false;
        }
        #endregion
        #region <<< З А П У С К   И   О С Т А Н О В   S E I K O   W D   И N T E R F A C E >>>
        /// <summary>
        /// Hands the shared Device to WatchDogThread, arms the watchdog device and checks its pin.
        /// It then schedules the service routine to run at once and every 240000 ms after that.
        /// </summary>
        public static void StartWatchDog()
        {
            WatchDogThread.Device = Threads.Device;
            WatchDogThread.Device.WatchDog.SetTimer(); // таймер контроля для сторожевого устройства
            WatchDogThread.Device.WatchDog.PinTimer(); // контроль состояния пина WD
            WatchDog_interface = new System.Threading.Timer(WatchDogThread.Work, null, 0, 240000); // контроль сторожевого устройства каждые 4 минуты
        }
        public static void StopWatchDog()
        {
            if (WatchDog_interface != null)
            {
                WatchDogThread.Device = Threads.Device;
                // The watchdog relay is switched off before the timer is disposed. Both steps
                // happen only when a timer exists, so calling this without a prior StartWatchDog
                // does nothing.
                WatchDogThread.Device.WatchDog.StopTimer(); // выключаем реле контроля для сторожевого устройства (WD)
                WatchDog_interface.Dispose();
                WatchDog_interface = null;
            }
        }
        #endregion
        #endregion

        #region <<< П Р О Г Р А М М Н Ы Е   П О Т О К И   У П Р А В Л Е Н И Я >>>
        /// <summary>
        /// Runs one device search: it stops the workers, calls FindDevices, and restarts the
        /// workers. FindPeriferals_interface is cleared on every way out, which lets
        /// StartFindThread start another search.
        /// </summary>
        public class FindPeriferalsThread
        {
            public static void Work()
            {
                try
                {
                    DeviceVariables Device = Threads.Device;
                    // Resets the search state, the stop request and the message flag on Device, so
                    // a new search does not inherit values from a previous one.
                    Device.FindState = 0;
                    Device.StopFind = false;
                    Device.ShowMessageFlag = 0;

                    // The workers are stopped before FindDevices runs, so the polling, emulation
                    // and archive loops are not running during the scan.
                    if (!Threads.StopThreads())
                    {
                        Variables.Constants_Enums.SetErrorEvent(null, new ErrorEventArgs("Поиск устройств. Невозможно закрыть поток(ки).", 0));
                        // If stopping fails, whatever did stop is restarted, and the search is
                        // skipped with an error event.
                        Threads.StartThreads();
                        Threads.FindPeriferals_interface = null;
                        return;
                    }

                    Device.FindDevices(); // поиск устройств

                    // The workers are restarted before the field is cleared, so a new search
                    // cannot begin while they are still being started.
                    Threads.StartThreads();
                    Threads.FindPeriferals_interface = null;
                }
                catch (Exception err)
                {
                    // On an exception the field is cleared first, so a failure in the restart
                    // below cannot block later searches. The restart has its own try so that its
                    // error is reported too.
                    Threads.FindPeriferals_interface = null;
                    Variables.Constants_Enums.SetErrorEvent(null, new ErrorEventArgs("Поиск устройств. Ошибка: " + err.Message, 0));
                    try
                    {
                        Threads.StartThreads();
                    }
                    catch (Exception err2)
                    {
                        Variables.Constants_Enums.SetErrorEvent(null, new ErrorEventArgs("Поиск устройств. Потоки не запущены: " + err2.Message, 0));
                    }
                }
            }
        }
        #region контроль сторжевого модуля
        /// <summary>
        /// Target of the four-minute watchdog timer. Its Device field is set by StartWatchDog and
        /// StopWatchDog before it is used.
        /// </summary>
        public class WatchDogThread
        {
            public static DeviceVariables Device;
            public static void Work(Object state)
            {
                Device.WatchDog.ProceedWatchDog();
            }
        }
        #endregion
        #region главный управляющий поток Time.THR
        /// <summary>
        /// Supervisor run every 100 s by ThreadControl_interface. Each pass checks that the storage
        /// module is reachable, checks the internal port's error count, and checks that the three
        /// workers are still alive. When one of these checks fails, it restarts the device through
        /// the watchdog. SecsFromStartCounter is the target of the separate one-second timer.
        /// </summary>
        public class ThreadControlThread
        {
        	/// <summary>
        	/// Counts consecutive passes in which the project-name file could not be found; it
        	/// returns to zero as soon as the file is found again.
        	/// </summary>
        	private static byte HDDLifeTime = 0;
            
            public static DeviceVariables Device;
            /// <summary>
            /// Seconds since start, advanced by SecsFromStartCounter. It wraps to 0 once it passes
            /// 0x00FFFFFF (16,777,215 s, about 194 days).
            /// </summary>
            public static long SecsFromStart = 0;
            public static void SecsFromStartCounter(Object state)
            {
                SecsFromStart++;
                if (SecsFromStart > 0x00FFFFFF)
                {
                    SecsFromStart = 0;
                }

            }
            public static int RandomDeltaMin = 0;
            public static Random rnd = new Random();
            /// <summary>
            /// Each pass refreshes the watchdog pin and ends early if the watchdog is inactive,
            /// then checks storage, port errors and the three workers. The watchdog state is read
            /// again before the archive and emulation checks, so a watchdog switched off during the
            /// pass skips the remaining checks.
            /// </summary>
            public static void Work(Object state)
            {
                Device.WatchDog.PinTimer(); // контроль состояния пина WD

                // если WD не активен - закрываем работу потока...
                if (!Device.WatchDog.Active) return;

                
                // Whether this file exists in ProjectsStorage is the test for whether the storage
                // module is reachable.
                if (!System.IO.File.Exists(Constants_Enums.ProjectsStorage + "\\LastProjName.rmt"))
                {
                	HDDLifeTime++;
                	// A restart follows the third consecutive miss. With the 100 s period, misses
                	// at t, t+100 and t+200 lead to RestartDevice at t+200, after a further 5 s
                	// pause.
                	if(HDDLifeTime>2){
                		Constants_Enums.SetErrorEvent(null,new ErrorEventArgs(">>>Модуль памяти "+Variables.Constants_Enums.StorageDir+" недоступен. Перезагрузка через 10 сек.", 0));
                		Thread.Sleep(5000);
                		Device.WatchDog.RestartDevice();
                	}
                }
                else
                {
                	HDDLifeTime=0;
                }

                // контроль ошибок порта
                if ((Device.COM != null) && (Device.COM.CryticalErrorCount > 20))
                {
                    // More than 20 critical errors on the internal COM port trigger a restart at
                    // once; unlike the other checks there is no pause first.
                    Constants_Enums.SetErrorEvent(null, new ErrorEventArgs(">>>Внутренний СОМ-порт. Много критических ошибок. Перезагрузка через 5 сек.", 0));
                    Device.WatchDog.RestartDevice();
                }
                
                //  О П Р О С / Е М УЛ Я Ц И Я ... Controller 6

                if (Threads.General_interface != null) // поток опроса перьев и уставок работает
                {
                    // Liveness handshake: the worker sets ItsAlive to true many times per cycle,
                    // and this supervisor sets it back to false. If it is still false on the next
                    // pass, 100 s later, the worker has not reached any marked step in that time,
                    // and the device is restarted.
                    if (General_thread.ItsAlive)
                    {
                        General_thread.ItsAlive = false;
                    }
                    else
                    {
                        Variables.Constants_Enums.SetErrorEvent(null, new ErrorEventArgs(">>>Поток опроса устройств в/в и вычисления объектов завис. Перезагрузка через 10 сек.", 0));
                        Thread.Sleep(5000);
                        Device.WatchDog.RestartDevice();
                    }
                }
                else
                {
                    // пуск потока опроса устройств и сохранения...
                    if ((Threads.General_interface == null) && (Threads.Device.COM != null))
                    {
                        // A polling worker whose field is null has ended, so it is started again
                        // with the same port and priority as in StartThreads.
                        Threads.General_interface = new Thread(new ThreadStart(General_thread.Work));
                        General_thread.Port = Threads.Device.COM;
                        Threads.General_interface.Priority = ThreadPriority.AboveNormal;
                        Threads.General_interface.Start();
                    }
                    else
                    {
                        // Reached only when the internal port is missing, since General_interface
                        // is already known to be null in this branch.
                        Variables.Constants_Enums.SetErrorEvent(null, new ErrorEventArgs("Поток опроса устройств в/в повторно не запущен. Порт недоступен.", 0));
                    }
                }

                // если WD не активен - закрываем работу потока...
                if (!Device.WatchDog.Active) return;
                

                // А Р Х И В А Ц И Я  Controller 9
                if (Threads.Arhivation_interface != null) // поток архивации данных работает
                {
                    // Same handshake as for the polling worker: a true flag is reset to false, and
                    // a false flag left since the last pass means the archive loop has stalled.
                    if (ArhivationThread.ItsAlive)
                    {
                        ArhivationThread.ItsAlive = false;
                    }
                    else
                    {
                        Variables.Constants_Enums.SetErrorEvent(null, new ErrorEventArgs(">>>Поток архивации данных завис. Перезагрузка через 10 сек.", 0));
                        Thread.Sleep(5000);
                        Device.WatchDog.RestartDevice();
                    }
                }
                else // пуск потока архивации данных...
                {
                    // An archive worker that has ended is started again. It sets its own field
                    // back to null when its loop exits.
                    Threads.Arhivation_interface = new Thread(new ThreadStart(ArhivationThread.Work));
                    Threads.Arhivation_interface.Start();
                }

                // если WD не активен - закрываем работу потока...
                if (!Device.WatchDog.Active) return;


                //E M U Controller 8 - эмуляция данных для перьев, уставок и каналов
                if (Threads.PenEmul_interface != null) // поток эмуляции данных работает
                {
                    // The emulation worker gets the same handshake: reset when alive, restart of
                    // the device when the flag was not refreshed for a whole period.
                    if (PenEmulThread.ItsAlive)
                    {
                        PenEmulThread.ItsAlive = false;
                    }
                    else
                    {
                        Variables.Constants_Enums.SetErrorEvent(null, new ErrorEventArgs(">>>Поток эмуляции данных завис. Перезагрузка через 10 сек.", 0));
                        Thread.Sleep(5000);
                        Device.WatchDog.RestartDevice();
                    }
                }
                else // пуск потока эмуляции данных...
                {
                    // An emulation worker that has ended is started again; the only condition is
                    // that its field is null.
                    Threads.PenEmul_interface = new Thread(new ThreadStart(PenEmulThread.Work));
                    Threads.PenEmul_interface.Start();
                }
            }
        }
        #endregion
        #region поток эмуляции перьев, уставок, каналов Controller 8
        /// <summary>
        /// Loops every 50 ms and does several jobs, each paced by its own pass counter. Setpoint
        /// emulation runs every TestUstSpeed passes, channel emulation every 10, recording
        /// decisions every 6, the screen saver every 11 and report refresh every 4. Real periods
        /// are longer, because the work time adds to each sleep.
        /// </summary>
        public class PenEmulThread
        {
            /// <summary>
            /// The job periods below are multiples of this sleep. For example, 10 passes give about
            /// 500 ms for channel emulation, plus the time spent working.
            /// </summary>
            public static int SpeedPeriod = 50; // период цикла в миллисекундах

            /// <summary>
            /// The setpoint test moves the value one step (Delta / 16) every pass, so a sweep
            /// across the band around the setpoint takes 32 passes (1.6 s).
            /// </summary>
            public static int TestUstSpeed = 1; // скорость смены значений УСТАВОК
            /// <summary>
            /// The stop methods clear this flag. Work sets it to true on entry, and the loop exits
            /// at the next test after it becomes false.
            /// </summary>
            public static bool tRunning = true;
            /// <summary>
            /// Set repeatedly during each pass and reset by ThreadControlThread; see the liveness
            /// check there.
            /// </summary>
            public static bool ItsAlive = true;

            /// <summary>
            /// Threads.Device is copied once here, so a later reassignment of Threads.Device is
            /// only seen after this worker restarts.
            /// </summary>
            public static void Work()
            {
                DeviceVariables Device=Threads.Device;

                PenClass Pen = null;
                PenClass.UstClass Ust = null;
                double vv = 0;

                int penIndex = 0, ustIndex = 0;
                // Pass counters for the individual jobs; each returns to 0 when its job runs.
                int i = 0, j = 0, k = 0, z = 0, reportCounter = 0;
                bool SaveFlag = false;
                TimeSpan tsNow = new TimeSpan(0, 0, 0);

                tRunning = true;

                ItsAlive = true;
                while (tRunning)
                {
                    Thread.Sleep(SpeedPeriod);

                    ItsAlive = true;
                    // An exception anywhere in a pass ends only that pass. A TR105 diagnostic is
                    // sent, and the loop continues. Report errors have their own handler further
                    // down.
                    try
                    {
                        // эмуляция уставок
                        ItsAlive = true;
                        i++;
                        // With TestUstSpeed at 1 the counter resets on every pass, so the setpoint
                        // value moves once every 50 ms.
                        if (i >= TestUstSpeed)
                        {
                            i = 0;

                            if (Device.PenUstValEmul)
                            {
                                // The indices are read once before the lock and then range-checked
                                // inside it, because the selected screen's pen list can change
                                // between passes.
                                penIndex = Device.PenEmulIndex;
                                ustIndex = Device.UstEmulIndex;
                                lock (Device.Screen.SyncRoot)
                                {
                                    // PenUstValEmul is tested again under the lock, so emulation
                                    // switched off in the meantime is honoured. A negative or
                                    // out-of-range index simply skips the step.
                                    if (Device.PenUstValEmul && (penIndex >= 0) && (Device.SelectedScreen().Pen.Count > penIndex) && (ustIndex >= 0) && (ustIndex < ((PenClass)Device.SelectedScreen().Pen[penIndex]).Ust.Count))
                                    {
                                        
                                        Pen = (PenClass)Device.SelectedScreen().Pen[penIndex];
                                        // Locking the pen keeps its value, direction and delta
                                        // consistent against other code that locks the same pen.
                                        lock (Pen)
                                        {
                                            Ust = (PenClass.UstClass)Pen.Ust[ustIndex];
                                            // A zero Delta defaults to one sixteenth of the pen's
                                            // range. For example, MinVal 0 and MaxVal 160 give a
                                            // Delta of 10.
                                            if (Pen.Delta == 0) Pen.Delta = (Pen.MaxVal-Pen.MinVal)/16;
                                            // A cValue of -10000 marks a pen that has not been
                                            // emulated yet; it then starts at the setpoint value.
                                            if (Pen.cValue == -10000) Pen.cValue = Ust.Value;

                                            // The value swings around the setpoint by plus or
                                            // minus Delta in steps of dVal. With setpoint 50,
                                            // Delta 10 and dVal 2 it climbs 52, 54 and so on up to
                                            // 60, turns, falls to 40, and turns again. cError is
                                            // cleared on every step.
                                            if(Pen.Direction) // идем вверх
                                            {
                                                Pen.cValue += Pen.dVal;

                                                if (Pen.cValue >= Ust.Value+Pen.Delta)
                                                {
                                                    Pen.Direction = false;
                                                }
                                                Pen.cError=0;
                                            }
                                            else // идем вниз
                                            {
                                                Pen.cValue -= Pen.dVal;

                                                if (Pen.cValue <= Ust.Value-Pen.Delta)
                                                {
                                                    Pen.Direction = true;
                                                }
                                                Pen.cError=0;
                                            }
                                        }
                                    }
                                }

                            }
                        }

                        // эмуляция значений каналов
                        ItsAlive = true;
                        // Channel emulation runs every tenth pass, about every 500 ms.
                        j++;
                        if (j >= 10)
                        {
                            j = 0;
                            if (Device.ChanValEmul)
                            {
                                if (Device.Periferals.Count > 0)
                                {
                                    // The peripheral list is locked, then each channel list.
                                    // General_thread takes the same locks when it refreshes relay
                                    // states, so the two loops do not walk these lists at the same
                                    // time.
                                    lock (Device.Periferals.SyncRoot)
                                    {
                                        foreach (PeriferalsClass p in Device.Periferals)
                                        {
                                            lock (p.Channal.SyncRoot)
                                            {
                                                foreach (PeriferalsClass.Channal_class channal in p.Channal)
                                                {
                                                    // Type 2 channels, which ArhivationThread archives
                                                    // as relay data, are left untouched. Every other
                                                    // channel is swept between its limits.
                                                    if (channal.Type != 2) // только для АЦП...
                                                    {
                                                        // ограничение порогов значений... 
                                                        if (channal.Value > channal.DiapMax)
                                                        {
                                                            // Clamping first brings a value that is outside the
                                                            // range back to the nearest limit before it is
                                                            // stepped.
                                                            channal.Value = channal.DiapMax;
                                                        }
                                                        if (channal.Value < channal.DiapMin)
                                                        {
                                                            channal.Value = channal.DiapMin;
                                                        }

                                                        if (channal.Type == 0) // 4-20
                                                        {
                                                            // The step depends on the channel type and on
                                                            // Number. A range of 100 with Number 1 gives 10 per
                                                            // step for type 0 and 20 for the other types; a
                                                            // larger Number slows the sweep in proportion.
                                                            vv = (channal.DiapMax - channal.DiapMin) / (channal.Number * 10);
                                                        }
                                                        else
                                                        {
                                                            vv = (channal.DiapMax - channal.DiapMin) / (channal.Number * 5);
                                                        }

                                                        if (channal.Direction) // идем вверх
                                                        {
                                                            channal.Value = channal.Value +vv;
                                                        }
                                                        else // идем вниз
                                                        {
                                                            channal.Value = channal.Value - vv;
                                                        }
                                                        // State and LineState 0 mark the emulated channel as
                                                        // valid and online, overriding any failure marks
                                                        // left from earlier polling.
                                                        channal.State = 0; 
                                                        channal.LineState = 0;
                                                        // Type 0 turns around at DiapMax and DiapMin. The
                                                        // value may pass a limit by up to one step before
                                                        // turning, and the clamp above pulls it back on the
                                                        // next run.
                                                        if (channal.Type == 0) // 4-20
                                                        {
                                                            if (channal.Direction)
                                                            {
                                                                if (channal.Value > channal.DiapMax)
                                                                {
                                                                    channal.Direction = false;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (channal.Value < channal.DiapMin)
                                                                {
                                                                    channal.Direction = true;
                                                                }
                                                            }
                                                        }
                                                        else // +-5V
                                                        {
                                                            // The other types turn at DiapMax and at the
                                                            // negative of DiapMax, so the range they sweep is
                                                            // symmetric around zero.
                                                            if (channal.Direction)
                                                            {
                                                                if (channal.Value > channal.DiapMax)
                                                                {
                                                                    channal.Direction = false;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (channal.Value < 0 - channal.DiapMax)
                                                                {
                                                                    channal.Direction = true;
                                                                }
                                                            }
                                                        }
                                                    } // if (channal.Type != 2) // только для АЦП...
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // O P R Erator-interface
                        ItsAlive = true;
                        // Recording decisions are made every sixth pass, about every 300 ms.
                        z++;
                        if (z >= 6)
                        {
                            z = 0;
                            // RegOnLine is worked out from scratch each time. Constant saving wins
                            // outright; otherwise an alarm, the time window or a button request
                            // can each switch it on.
                            SaveFlag = false;
                            // производим сохранения по обычному времени
                            if (Device.DataConstSave == 1)
                            {
                                // Any automatic reason for recording clears a pending button
                                // request.
                                SaveFlag = true;
                                Device.NeedToButtonSave = false;
                            }
                            else
                            {
                                // производим сохранение по сигналу Alarm
                                if (Device.DataAlarmSave == 1 && Device.ALARM)
                                {
                                    SaveFlag = true;
                                    Device.NeedToButtonSave = false;
                                }

                                // производим сохранение по сигналу времени
                                if ((Device.DataTimeSave == 1) && (!SaveFlag))
                                {
                                    // вычисляем соременный интервал...            
                                    tsNow = Device.Now_Time.TimeOfDay;
                                    // When onTime is not after offTime, the window is one stretch
                                    // of the day with both ends included; otherwise it crosses
                                    // midnight. For example, with onTime 22:00 and offTime 06:00,
                                    // the times 23:30 and 05:00 qualify and 12:00 does not.
                                    if (Device.onTime.CompareTo(Device.offTime) <= 0)
                                    {
                                        if (tsNow.CompareTo(Device.onTime) >= 0 && tsNow.CompareTo(Device.offTime) <= 0)
                                        {
                                            SaveFlag = true;
                                            Device.NeedToButtonSave = false;
                                        }
                                    }
                                    else
                                    {
                                        if (tsNow.CompareTo(Device.onTime) >= 0 || tsNow.CompareTo(Device.offTime) <= 0)
                                        {
                                            SaveFlag = true;
                                            Device.NeedToButtonSave = false;
                                        }
                                    }
                                }
                                // A button request keeps recording on while NeedToButtonSave stays
                                // true. In this method it is cleared only when another reason for
                                // saving applies.
                                if (Device.DataButtonSave == 1 && Device.NeedToButtonSave)
                                {
                                    SaveFlag = true;
                                }
                            }

                            // RegOnLine is written once, after all reasons have been weighed in
                            // the local SaveFlag, so no half-decided value is ever stored in it.
                            Device.RegOnLine = SaveFlag;


                            // онлайн регистрация
                            SaveFlag = false;

                            // производим сохранения по сигналу Alarm
                            if (Device.DataAlarmSaveF == 1)
                            {
                                // AlarmFastSave follows ALARMfast while fast alarm saving is
                                // enabled and is false otherwise. ArhivationThread combines it
                                // with RegFastOn.
                                if (Device.ALARMfast)
                                {
                                    SaveFlag = true;
                                    Device.AlarmFastSave = true;
                                }
                                else
                                {
                                    Device.AlarmFastSave = false;
                                }
                            }
                            else
                            {
                                Device.AlarmFastSave = false;
                            }
                            // производим сохранение по сигналу времени
                            if ((Device.DataTimeSaveF == 1) && (!SaveFlag))
                            {


                                // вычисляем соременный интервал...            
                                tsNow = Device.Now_Time.TimeOfDay;
                                // Uses the same within-the-day or across-midnight window test as
                                // above, with the fast-registration times onTimeF and offTimeF.
                                // Fast registration has no button path.
                                if (Device.onTimeF.CompareTo(Device.offTimeF) <= 0)
                                {
                                    if (tsNow.CompareTo(Device.onTimeF) >= 0 && tsNow.CompareTo(Device.offTimeF) <= 0)
                                    {
                                        SaveFlag = true;
                                    }
                                }
                                else
                                {
                                    if (tsNow.CompareTo(Device.onTimeF) >= 0 || tsNow.CompareTo(Device.offTimeF) <= 0)
                                    {
                                        SaveFlag = true;
                                    }
                                }
                            }

                            // ArhivationThread reads RegOnLineF to choose the registration state
                            // it passes to AddBlockF with each pen.
                            Device.RegOnLineF = SaveFlag;
                        }


                        ItsAlive = true;
                        k++;
                        // Because the test is k > 10, k reaches 11, so the screen saver is
                        // refreshed every eleventh pass, about every 550 ms.
                        if (k > 10)
                        {
                            k = 0;
                            Device.ScreenSaverRefresh();
                        }

                        // вычисление показаний для отчетов
                        ItsAlive=true;
                        reportCounter++;
                        // Reports are recomputed every fourth pass, about every 200 ms. This
                        // happens under the report list lock, which ArhivationThread also takes
                        // when it saves the reports.
                        if (reportCounter >= 4)
                        {
                            reportCounter = 0;
                            try
                            {
                                lock (Device.Report.SyncRoot)
                                {
                                    foreach (ReportClass report in Device.Report)
                                    {
                                        // A stop request ends the report walk early, and the main
                                        // loop exits at its next test.
                                        if (!tRunning)
                                        {
                                            break;
                                        }
                                        report.RefreshReport();
                                    }
                                }
                            }
                            catch (Exception err)
                            {
                                Variables.Constants_Enums.SetErrorEvent(null, new ErrorEventArgs("Критическая ошибка при вычислении Отчётов: " + err.Message, 0));
                            }
                        }
                        ItsAlive = true;
                    }
                    catch
                    {
                        // The diagnostic goes through Device.SendError, and the loop carries on
                        // with the next pass.
                        Device.SendError("-> Диагностика: TR105");
                    }
                }
                // Clearing the field is the signal StopThreads waits for, and it lets the
                // supervisor or StartThreads start a new emulation worker.
                PenEmul_interface = null;
            }
        }
        #endregion
        #region поток архивации данных защелкнутых перьев и уставок Controller 9
        /// <summary>
        /// Archives data in blocks. Every 500 ms it checks for a change of day. Once BlockLength
        /// seconds have passed since the last block, or fast registration asks for one, it writes
        /// pens with their setpoints and trends, then events, relay channels and reports. Every 600
        /// passes it also refreshes the storage size.
        /// </summary>
        public class ArhivationThread
        {
            /// <summary>
            /// At this period, the 600-pass storage check comes round about every 300 s.
            /// </summary>
            public static int SpeedPeriod = 500;
            public static bool ItsAlive = true;
            public static bool tRunning = true;


            public static void Work()
            {
                DeviceVariables Device = Threads.Device;

                DateTime t;
                TimeSpan DeltaTime = TimeSpan.FromSeconds(0);
                // s holds the time of the last block, so the first block is written BlockLength
                // seconds after the worker starts.
                DateTime s = Device.Now_Time;

                // Starting above 600 makes the very first pass query the storage size, instead of
                // waiting about 300 s.
                int countsec = 1000;

                byte RegOnLineTemp = 0;
                
                tRunning = true;

                ItsAlive = true;
                while (tRunning)
                {
                    Thread.Sleep(SpeedPeriod);
                    ItsAlive = true;
                    
                    // While memory is full or a network copy of the archive is in progress,
                    // nothing is archived and the storage check does not run. The loop keeps
                    // sleeping and signalling that it is alive.
                    if ((!Device.EndOfMemory) && (Device.ArhiveNETCopyEnable <= 0))
                    {
                        t = Device.Now_Time;

                        // если начался новый день делаем запись в куму о завершении прошлого дня в 23:59:59 и начале нового в 00:00:00
                        Device.DataBase.CheckForDayDivide(t,Threads.Device);
                        
                        // проверяем необходимость архивации данных
                        DeltaTime = t.Subtract(s);
                        // The absolute difference is used, so a clock set backwards also counts as
                        // elapsed time. After the clock moves back one hour the delta is 3600 s, a
                        // block is written at once, and s then follows the new time.
                        if (DeltaTime.TotalMilliseconds < 0)
                        {
                            DeltaTime = DeltaTime.Negate(); // смена знака отрицательной дельты :)
                        }
                        
                        // RegFastOn forces a block on every pass, whatever BlockLength says. It is
                        // cleared once the pen section below has run.
                        if ((DeltaTime.TotalSeconds >= Device.BlockLength) || (Device.RegFastOn))
                        {
                            // s is reset before writing, so the next interval is measured from the
                            // start of this block.
                            s = t;

                            // сохранение перьев и уставок в архиве
                            try
                            {
                                // Device.Pen is walked while holding SyncDelPenArhObj, not the
                                // list's SyncRoot. Only code that takes SyncDelPenArhObj is kept
                                // out during the walk.
                                lock (Device.SyncDelPenArhObj)
                                {
                                    foreach (PenClass Pen in Device.Pen)
                                    {
                                        if (!tRunning)
                                        {
                                            break;
                                        }
                                        ItsAlive = true;
                                        
                                        
                                        // A failed write is reported with the database's last
                                        // error, and the loop goes on to the server buffer and to
                                        // the pen's setpoints.
                                        if (!Device.DataBase.AddBlock(Pen))
                                        {
                                            Device.SendError("Контроль Wrp [" + Pen.Name + "] " + Device.DataBase.LastErrorMsg);                                        
                                        }

                                        // The registration state passed with each block is 0 when
                                        // fast registration is off and 1 when it is on. It is 2
                                        // when a fast alarm save coincides with a forced fast
                                        // block.
                                        if (Device.RegOnLineF)
                                        {
                                            if (Device.AlarmFastSave && Device.RegFastOn)
                                            {
                                                RegOnLineTemp = 2;
                                            }
                                            else
                                            {
                                                RegOnLineTemp = 1;
                                            }
                                        }
                                        else
                                        {
                                            RegOnLineTemp = 0;
                                        }
                                        ItsAlive = true;
                                        if (!Device.DataBase.AddBlockF(Pen, RegOnLineTemp)) // сохраняем в буфер для отправки на сервер состояние регистрации 
                                        {
                                            Device.SendError("Контроль WrpF [" + Pen.Name + "] " + Device.DataBase.LastErrorMsg);
                                        }
                                        ItsAlive = true;
                                        lock (Pen.Ust.SyncRoot)
                                        {
                                            foreach (PenClass.UstClass ust in Pen.Ust)
                                            {
                                                // Only setpoints and trends with data waiting in
                                                // arDB are written; empty buffers are skipped.
                                                if (ust.arDB.Count > 0)
                                                {
                                                    ItsAlive = true;
                                                    if (!tRunning)
                                                    {
                                                        break;
                                                    }
                                                    if (!Device.DataBase.AddBlock(ust))
                                                    {
                                                        Device.SendError("Контроль WrUst [" + Pen.Name + "." + ust.Name + "] " + Device.DataBase.LastErrorMsg);
                                                    }
                                                }
                                            }
                                        }
                                        ItsAlive = true;
                                        // Checked between the setpoints and the trends, so a stop
                                        // request does not have to wait for the trends of the
                                        // current pen.
                                        if (!tRunning)
                                        {
                                            break;
                                        }
                                        lock (Pen.Trend.SyncRoot)
                                        {
                                            foreach (PenClass.TrendClass trend in Pen.Trend)
                                            {
                                                if (trend.arDB.Count > 0)
                                                {
                                                    ItsAlive = true;
                                                    if (!tRunning)
                                                    {
                                                        break;
                                                    }
                                                    if (!Device.DataBase.AddBlock(trend))
                                                    {
                                                        Device.SendError("Контроль WrTrend [" + Pen.Name + "." + trend.Name + "] " + Device.DataBase.LastErrorMsg);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception err)
                            {
                                Variables.Constants_Enums.SetErrorEvent(Device, new ErrorEventArgs("Критическая ошибка при сохранении в архив Перьев и Уставок: " + err.Message, 0));
                            }

                            // The request is cleared only after the pen section, so every pen in
                            // this block was tagged under the same RegFastOn value, whether or not
                            // the section threw.
                            Device.RegFastOn = false;

                            // сохранение событий в архиве        
                            try
                            {
                                // Each section has its own try, so a failure while saving pens
                                // does not stop events, relays or reports from being saved in the
                                // same block.
                                lock (Device.Event.SyncRoot)
                                {
                                    foreach (EventClass _event in Device.Event)
                                    {
                                        if (!tRunning)
                                        {
                                            break;
                                        }
                                        ItsAlive = true;
                                        if (_event.arDB.Count > 0)
                                        {
                                            if (!Device.DataBase.AddBlock(_event))
                                            {
                                                Variables.Constants_Enums.SetErrorEvent(null, new ErrorEventArgs("AddBlock [" + _event.Name + "] Ошибка сохранения данных события в архив." + Device.DataBase.LastErrorMsg, 0));
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception err)
                            {
                                Variables.Constants_Enums.SetErrorEvent(Device, new ErrorEventArgs("Критическая ошибка при сохранении в архив Событий: " + err.Message, 0));
                            }

                            // сохранение периферийных данных реле в архиве
                            try
                            {
                                // Only Type 2 channels are archived here, and only when they hold
                                // buffered data in arDB.
                                foreach (PeriferalsClass periferals in Device.Periferals)
                                {
                                    foreach (PeriferalsClass.Channal_class data in periferals.Channal)
                                    {
                                        if (data.Type == 2)
                                        {
                                            if (!tRunning)
                                            {
                                                break;
                                            }
                                            ItsAlive = true;
                                            if (data.arDB.Count > 0)
                                            {
                                                if (!Device.DataBase.AddBlock(data))
                                                {
                                                    Variables.Constants_Enums.SetErrorEvent(null, new ErrorEventArgs("AddBlock [" + data.Name + "] Ошибка сохранения данных реле в архив." + Device.DataBase.LastErrorMsg, 0));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception err)
                            {
                                Variables.Constants_Enums.SetErrorEvent(Device, new ErrorEventArgs("Критическая ошибка при сохранении в архив Реле: " + err.Message, 0));
                            }

                            // сохранение отчетов в архиве
                            try
                            {
                                lock (Device.Report.SyncRoot)
                                {
                                    foreach (ReportClass report in Device.Report)
                                    {
                                        if (!tRunning)
                                        {
                                            break;
                                        }
                                        ItsAlive = true;
                                        // SaveReport(false) writes each report to disk under the
                                        // report list lock that PenEmulThread holds while
                                        // refreshing reports, so a report is not saved in the
                                        // middle of being recomputed.
                                        if (!report.SaveReport(false))
                                        {
                                            Variables.Constants_Enums.SetErrorEvent(null, new ErrorEventArgs("SaveReport [" + report.Name + "] Ошибка сохранения данных отчета на диск." + Device.DataBase.LastErrorMsg, 0));
                                        }
                                    }
                                }
                            }
                            catch (Exception err)
                            {
                                Variables.Constants_Enums.SetErrorEvent(Device, new ErrorEventArgs("Критическая ошибка при сохранении в архив Отчётов: " + err.Message, 0));
                            }
                        }
                        
                        countsec++;
                        // The storage size is queried on the first pass and then every 600 passes,
                        // about every five minutes.
                        if (countsec >= 600)
                        {
                            countsec = 0;
                            if (!Device.Get_StorageSize())
                            {
                                Variables.Constants_Enums.SetErrorEvent(null, new ErrorEventArgs("Ошибка получения состояния памяти!", 0));
                            }
                        }
                    }
                }


                // Signals StopThreads and the supervisor that the archive worker has ended.
                Threads.Arhivation_interface = null;
            }
        }
        #endregion
        #region поток опроса устройств в/в и сохранения данных Controller 6
        /// <summary>
        /// Polling and computing worker. Every 150 ms it advances a cycle counter. On a computing
        /// cycle it polls each peripheral, unless emulating, and then refreshes pens, events and
        /// relay states. The static Port and the four helpers below carry out request-reply
        /// exchanges on the same internal port, each serialised by lock(Port).
        /// </summary>
        public class General_thread
        {
            public static bool ItsAlive = true;
            public static bool tRunning = true;

            public static int SpeedPeriod = 150; // период цикла в миллисекундах
            /// <summary>
            /// Overwritten on each pass: 1 while pens are emulated and 2 otherwise, which gives a
            /// computing cycle every 150 ms or every 300 ms.
            /// </summary>
            public static int ReadCalcPeriod = 1; // период опроса данных устройств и вычислений (в циклах SpeedPeriod)
            /// <summary>
            /// The internal serial port, set by StartThreads and ThreadControlThread before the
            /// worker starts. Every transmit-and-receive pair on it is done under lock(Port), so
            /// exchanges from different threads do not interleave.
            /// </summary>
            public static COM_port Port;

            public unsafe static void Work()
            {
            	DeviceVariables Device=Threads.Device;

            	// cyc counts passes up to ReadCalcPeriod. bRetVal, chArray, tVal and pWord are
            	// scratch variables shared by all the device branches below.
            	int cyc = 0; // счетчик циклов непрерывного вычисления
                int retry;
                string ParcelIn = "";
                byte DevAddr = 0;
                string ChanCounts = "";
                string Preambula = "";
                float tVal = 0;
                byte bInput = 0;
                byte bRetVal = 0;
                ushort[] chArray;
                ushort dword1 = 0;
                ushort* pWord;

                tRunning = true;
                ItsAlive = true;
                while (tRunning)
                {
                    Thread.Sleep(SpeedPeriod);
                    ItsAlive = true;
                    // Testing again after the sleep lets a stop take effect without one more cycle
                    // of polling.
                    if (!tRunning)
                    {
                        break;
                    }

                    if (Device.PenUstValEmul)
                    {
                        ReadCalcPeriod = 1; // при эмуляции период опроса должен быть максимально малым
                    }
                    else
                    {
                        ReadCalcPeriod = 2; // при работе с устройствами период опроса - штатный
                    }

                    // производим вычисления с заданным  пер?дом
                    cyc++;

                    if (cyc >= ReadCalcPeriod)
                    {
                        cyc = 0;

                        // Real polling is skipped while either channels or pens are emulated;
                        // pens, events and relays are still computed further down.
                        if (!Device.ChanValEmul && !Device.PenUstValEmul)
                        {
                            try
                            {
                                // Devices are taken by index on each cycle. An exception while
                                // fetching one skips that index.
                                for (int A = 0; A < Device.Periferals.Count; A++)
                                {
                                    PeriferalsClass p = null;
                                    try
                                    {
                                        p = Device.Periferals[A] as PeriferalsClass;
                                    }catch{continue;}
                                    
                                    PeriferalsClass.Channal_class chl = null;

                                    if (!tRunning)
                                    {
                                        break;
                                    }
                                    ItsAlive = true;
                                    
                                    // LineState 1 marks a device excluded after too many missed
                                    // replies. It is not polled until MisCheckPeriod has passed
                                    // since LineOffTime.
                                    if (p.LineState == 1)
                                    {
                                        // The elapsed time is compared as a TimeSpan. For example,
                                        // with a 30 s period, a device dropped at 10:00:00 is
                                        // tried again on the first cycle after 10:00:30.
                                        if (Device.Now_Time.Subtract(p.LineOffTime) >= p.MisCheckPeriod)
                                        {
                                            p.LineState = 0;
                                            // The device is re-admitted one short of the limit, so
                                            // a single further failure excludes it again: with
                                            // ErrMissingCount 3 the counter becomes 2, and one
                                            // missed reply brings it to 3. ReFreshLine suppresses
                                            // the warning for such a repeated exclusion.
                                            p.MissingParcels = (byte)(Device.ErrMissingCount - 1);
                                            p.ReFreshLine = true;
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                    
                                        // Exclusion takes effect on the device's next visit after
                                        // its count reaches ErrMissingCount. Its channels are
                                        // marked missing (LineState 1, State 99), and every
                                        // non-relay value becomes -11111.
                                        if (p.MissingParcels >= Device.ErrMissingCount)
                                        {
                                            // такой периферийный прибор сейчас недоступен
                                            p.LineState = 1;
                                            p.LineOffTime = Device.Now_Time;
                                            foreach (PeriferalsClass.Channal_class ch in p.Channal)
                                            {
                                                ch.LineState = 1;
                                                ch.State = 99;
                                                if (ch.Type != 2)
                                                {
                                                    ch.Value = -11111;
                                                }
                                            }
                                            // The warning is sent only for a first exclusion.
                                            // After a re-admission that fails again it stays
                                            // silent until a successful poll clears ReFreshLine.
                                            if (!p.ReFreshLine)
                                            {
                                                Device.SendError("ВНИМАНИЕ! Устройство <" + p.Name + "> отсутствует или неисправно. Исключено из обмена.");
                                            }
                                            continue; // обрабатываем следующие данные
                                        }

                                        // External devices are polled only in external-device
                                        // mode, and only over the protocol configured for the
                                        // outgoing port. This is the same ExtDevEn flag that stops
                                        // ReceivedParcelAnalize from answering.
                                        if (p.ExternalDevice)
                                        {
                                            // With external-device mode off, the channels are
                                            // shown as missing on every cycle. The missed-reply
                                            // counter is not touched.
                                            if (Device.ExtDevEn == 0)
                                            {
                                                foreach (PeriferalsClass.Channal_class ch in p.Channal)
                                                {
                                                    ch.LineState = 1;
                                                    ch.State = 99;
                                                    if (ch.Type != 2)
                                                    {
                                                        ch.Value = -11111;
                                                    }
                                                }
                                                continue; // обрабатываем следующие данные
                                            }
                                            else
                                            {
                                                // A device whose protocol differs from the outgoing
                                                // port's protocol is left as it is: neither polled
                                                // nor marked.
                                                if (Device.OutCOM_Protocol != p.OutCOM_Protocol)
                                                {
                                                    continue; // обрабатываем следующие данные
                                                }
                                                switch (p.OutCOM_Protocol)
                                                {
                                                    // External devices that use the ASCII protocol are
                                                    // not polled in this branch.
                                                    case ProtocolType.ZalvorioASCII:
                                                        continue; // обрабатываем следующие данные
                                                    // MODBUS devices are read through Device.oCOM. Every
                                                    // MODBUS branch ends at the continue after the inner
                                                    // switch, so these devices never reach the ASCII
                                                    // polling below.
                                                    case ProtocolType.MODBUS:
                                                        switch (p.Type)
                                                        {
                                                            case (ushort)DevicesType.MODBUS_PM_17_4_20: // PM_17_4_20
                                                                // Reads two input registers starting at 1283; the
                                                                // first carries one bit per discrete input.
                                                                chArray = Device.oCOM.ReadRegisters04(p.Address, 1283, 2, ref bRetVal);
                                                                // A nonzero bRetVal means the request failed. The
                                                                // missed-reply counter rises, capped at 200 so that
                                                                // repeated failures cannot wrap it, and the device
                                                                // is skipped for this cycle. The other MODBUS and
                                                                // ASCII branches count misses the same way.
                                                                if (bRetVal != 0)
                                                                {
                                                                    p.MissingParcels++;
                                                                    if (p.MissingParcels > 200)
                                                                    {
                                                                        p.MissingParcels = 200;
                                                                    }
                                                                    continue; // обрабатываем следующие данные
                                                                }

                                                                // A null array with a zero return code leaves every
                                                                // channel as it was. A reply shorter than two
                                                                // registers marks the channels invalid (State 99)
                                                                // but still online, with non-relay values set to 0.
                                                                if (chArray != null)
                                                                {
                                                                    if (chArray.Length > 1)
                                                                    {
                                                                        p.MissingParcels = 0;
                                                                        p.ReFreshLine = false;
                                                                        dword1 = chArray[0];
                                                                        // Channel z takes bit z of the first register, so
                                                                        // 0x0005 sets channels 0 and 2 to 1 and the rest to
                                                                        // 0. The mask is a byte: from channel 8 on it shifts
                                                                        // out to 0, and those channels read 0.
                                                                        for (byte z = 0; z < p.Channal.Count; z++)
                                                                        {
                                                                            bInput = 1;
                                                                            bInput <<= z;
                                                                            bInput = (byte)(dword1 & bInput);
                                                                            if (bInput == 0)
                                                                            {
                                                                                ((PeriferalsClass.Channal_class)p.Channal[z]).Value = 0;
                                                                            }
                                                                            else
                                                                            {
                                                                                ((PeriferalsClass.Channal_class)p.Channal[z]).Value = 1;
                                                                            }
                                                                            ((PeriferalsClass.Channal_class)p.Channal[z]).State = 0;
                                                                            ((PeriferalsClass.Channal_class)p.Channal[z]).LineState = 0;
                                                                        }

                                                                    }
                                                                    else
                                                                    {
                                                                        foreach (PeriferalsClass.Channal_class ch in p.Channal)
                                                                        {
                                                                            ch.LineState = 0;
                                                                            ch.State = 99;
                                                                            if (ch.Type != 2)
                                                                            {
                                                                                ch.Value = 0;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                break;
                                                            case (ushort)DevicesType.MODBUS_PM_32_20: // PM_32_20
                                                                // Makes the same request as the 17-channel type, but
                                                                // only channels of Type 1 are updated. Each takes
                                                                // the bit at its position in the whole channel list,
                                                                // not its position among the Type 1 channels.
                                                                chArray = Device.oCOM.ReadRegisters04(p.Address, 1283, 2, ref bRetVal);
                                                                if (bRetVal != 0)
                                                                {
                                                                    p.MissingParcels++;
                                                                    if (p.MissingParcels > 200)
                                                                    {
                                                                        p.MissingParcels = 200;
                                                                    }
                                                                    continue; // обрабатываем следующие данные
                                                                }

                                                                if (chArray != null)
                                                                {
                                                                    if (chArray.Length > 1)
                                                                    {
                                                                        p.MissingParcels = 0;
                                                                        p.ReFreshLine = false;
                                                                        dword1 = chArray[0];
                                                                        for (byte z = 0; z < p.Channal.Count; z++)
                                                                        {
                                                                            if (((PeriferalsClass.Channal_class)p.Channal[z]).Type == 1)
                                                                            {
                                                                                bInput = 1;
                                                                                bInput <<= z;
                                                                                bInput = (byte)(dword1 & bInput);
                                                                                if (bInput == 0)
                                                                                {
                                                                                    ((PeriferalsClass.Channal_class)p.Channal[z]).Value = 0;
                                                                                }
                                                                                else
                                                                                {
                                                                                    ((PeriferalsClass.Channal_class)p.Channal[z]).Value = 1;
                                                                                }
                                                                                ((PeriferalsClass.Channal_class)p.Channal[z]).State = 0;
                                                                                ((PeriferalsClass.Channal_class)p.Channal[z]).LineState = 0;
                                                                            }
                                                                        }

                                                                    }
                                                                    else
                                                                    {
                                                                        foreach (PeriferalsClass.Channal_class ch in p.Channal)
                                                                        {
                                                                            ch.LineState = 0;
                                                                            ch.State = 99;
                                                                            if (ch.Type != 2)
                                                                            {
                                                                                ch.Value = 0;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                break;
                                                            case (ushort)DevicesType.PMChannelized:
                                                                // Each channel describes its own MODBUS read: the
                                                                // function in MdCmd, the start address in MdAddr and
                                                                // the count in MdRegCount. Only channels with
                                                                // MdAdrTyp 0 issue a read, and a failed read is
                                                                // counted without skipping the device's remaining
                                                                // channels.
                                                                lock (p.Channal.SyncRoot)
                                                                {
                                                                    for (int i = 0; i < p.Channal.Count; i++)
                                                                    {
                                                                        chl = (PeriferalsClass.Channal_class)p.Channal[i];
                                                                        if (chl.MdAdrTyp == 0)
                                                                        {
                                                                            switch (chl.MdCmd)
                                                                            {
                                                                                case 0: // пустая команда - не обрабатываем
                                                                                    // continue here moves on to the next channel, not to
                                                                                    // the next device.
                                                                                    continue;
                                                                                case 1: // Read Discrete Inputs (02)
                                                                                    chArray = Device.oCOM.ReadDin02(p.Address, chl.MdAddr, 1, ref bRetVal);
                                                                                    if (bRetVal != 0)
                                                                                    {
                                                                                        p.MissingParcels++;
                                                                                        if (p.MissingParcels > 200)
                                                                                        {
                                                                                            p.MissingParcels = 200;
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // A successful read brings the device back online
                                                                                        // and clears its missed count. The returned array
                                                                                        // goes to the channel's GetModbusData and then to
                                                                                        // each channel in GroupChannals, each call receiving
                                                                                        // what the previous one returned, so one request
                                                                                        // feeds the whole group.
                                                                                        p.LineState = 0;
                                                                                        p.MissingParcels = 0;
                                                                                        p.ReFreshLine = false;
                                                                                        //периферийный прибор доступен, данные по каналам обновляем...
                                                                                        chArray = chl.GetModbusData(chArray);
                                                                                        chl.LineState = 0;

                                                                                        foreach (PeriferalsClass.Channal_class PClast in chl.GroupChannals)
                                                                                        {
                                                                                            chArray = PClast.GetModbusData(chArray);
                                                                                            PClast.LineState = 0;
                                                                                        }
                                                                                    }
                                                                                    break;
                                                                                case 2: // Read Holding Registers (03)
                                                                                    // Function 03 reads MdRegCount holding registers;
                                                                                    // success and failure are handled exactly as for
                                                                                    // function 02.
                                                                                    chArray = Device.oCOM.ReadRegisters03(p.Address, chl.MdAddr, chl.MdRegCount, ref bRetVal);
                                                                                    if (bRetVal != 0)
                                                                                    {
                                                                                        p.MissingParcels++;
                                                                                        if (p.MissingParcels > 200)
                                                                                        {
                                                                                            p.MissingParcels = 200;
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        p.LineState = 0;
                                                                                        p.MissingParcels = 0;
                                                                                        p.ReFreshLine = false;
                                                                                        //периферийный прибор доступен, данные по каналам обновляем...
                                                                                        chArray = chl.GetModbusData(chArray);
                                                                                        chl.LineState = 0;

                                                                                        foreach (PeriferalsClass.Channal_class PClast in chl.GroupChannals)
                                                                                        {
                                                                                            chArray = PClast.GetModbusData(chArray);
                                                                                            PClast.LineState = 0;
                                                                                        }
                                                                                    }
                                                                                    break;
                                                                                case 4: // Read Input Registers (04)
                                                                                    // Function 04 reads input registers, with the same
                                                                                    // handling as the other two functions.
                                                                                    chArray = Device.oCOM.ReadRegisters04(p.Address, chl.MdAddr, chl.MdRegCount, ref bRetVal);
                                                                                    if (bRetVal != 0)
                                                                                    {
                                                                                        p.MissingParcels++;
                                                                                        if (p.MissingParcels > 200)
                                                                                        {
                                                                                            p.MissingParcels = 200;
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        p.LineState = 0;
                                                                                        p.MissingParcels = 0;
                                                                                        p.ReFreshLine = false;
                                                                                        //периферийный прибор доступен, данные по каналам обновляем...
                                                                                        chArray = chl.GetModbusData(chArray);
                                                                                        chl.LineState = 0;

                                                                                        foreach (PeriferalsClass.Channal_class PClast in chl.GroupChannals)
                                                                                        {
                                                                                            chArray = PClast.GetModbusData(chArray);
                                                                                            PClast.LineState = 0;
                                                                                        }
                                                                                    }
                                                                                    break;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                break;
                                                            case (ushort)DevicesType.ADAM_4018: // ADAM
                                                                // Reads thirty-two input registers starting at 1296,
                                                                // four per channel: the first two hold a float and
                                                                // the third a state.
                                                                chArray = Device.oCOM.ReadRegisters04(p.Address, 1296, 32, ref bRetVal);
                                                                if (bRetVal != 0)
                                                                {
                                                                    p.MissingParcels++;
                                                                    if (p.MissingParcels > 200)
                                                                    {
                                                                        p.MissingParcels = 200;
                                                                    }
                                                                    continue; // обрабатываем следующие данные
                                                                }
                                                                
                                                                if (chArray != null)
                                                                {
                                                                    // At least 32 registers are needed to decode. A
                                                                    // shorter reply marks the channels invalid with
                                                                    // value -11111 but leaves them online.
                                                                    if (chArray.Length > 31)
                                                                    {
                                                                        p.MissingParcels = 0;
                                                                        p.ReFreshLine = false;

                                                                        for (byte z = 0; z < p.Channal.Count; z++)
                                                                        {
                                                                            // The float is built by writing 16-bit halves
                                                                            // straight into tVal. On a little-endian machine,
                                                                            // word z*4+1 becomes the low half and word z*4 the
                                                                            // high half, so the register stream carries the high
                                                                            // word first. Channel 1 takes its value from
                                                                            // registers 4 and 5 and its state from register 6.
                                                                            pWord = (ushort*)(&tVal);
                                                                            pWord[0] = chArray[z*4+1];
                                                                            pWord[1] = chArray[z*4];
                                                                            ((PeriferalsClass.Channal_class)p.Channal[z]).Value = tVal;
                                                                            ((PeriferalsClass.Channal_class)p.Channal[z]).State = (byte)chArray[z*4+2];
                                                                            ((PeriferalsClass.Channal_class)p.Channal[z]).LineState = 0;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        foreach (PeriferalsClass.Channal_class ch in p.Channal)
                                                                        {
                                                                            ch.LineState = 0;
                                                                            ch.State = 99;
                                                                            if (ch.Type != 2)
                                                                            {
                                                                                ch.Value = -11111;
                                                                            }
                                                                        }
                                                                    }
                                                                    
                                                                }
                                                                break;
                                                            case (ushort)DevicesType.PM320AEI: // PM320AEI
                                                                // Uses the same four-register layout as the ADAM
                                                                // branch, with 24 registers, enough for six
                                                                // channels.
                                                                chArray = Device.oCOM.ReadRegisters04(p.Address, 1296, 24, ref bRetVal);
                                                                if (bRetVal != 0)
                                                                {
                                                                    p.MissingParcels++;
                                                                    if (p.MissingParcels > 200)
                                                                    {
                                                                        p.MissingParcels = 200;
                                                                    }
                                                                    continue; // обрабатываем следующие данные
                                                                }
                                                                    
                                                                if (chArray != null)
                                                                {
                                                                    if (chArray.Length > 23)
                                                                    {
                                                                        p.MissingParcels = 0;
                                                                        p.ReFreshLine = false;

                                                                        for (byte z = 0; z < p.Channal.Count; z++)
                                                                        {
                                                                            pWord = (ushort*)(&tVal);
                                                                            pWord[0] = chArray[z*4+1];
                                                                            pWord[1] = chArray[z*4];
                                                                            ((PeriferalsClass.Channal_class)p.Channal[z]).Value = tVal;
                                                                            ((PeriferalsClass.Channal_class)p.Channal[z]).State = (byte)chArray[z*4+2];
                                                                            ((PeriferalsClass.Channal_class)p.Channal[z]).LineState = 0;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        foreach (PeriferalsClass.Channal_class ch in p.Channal)
                                                                        {
                                                                            ch.LineState = 0;
                                                                            ch.State = 99;
                                                                            if (ch.Type != 2)
                                                                            {
                                                                                ch.Value = -11111;
                                                                            }
                                                                        }
                                                                    }

                                                                }
                                                                break;
                                                        }
                                                        // Ends the device's visit after any MODBUS branch.
                                                        continue; // обрабатываем следующие данные
                                                }
                                            }
                                        }

                                        

                                        // сбор данных для периферийных приборов
                                        if ((p.Type != (ushort)DevicesType.PRO_M_Din) || (p.DInCount != 0))
                                        {
                                            // PRO_M_Din devices without discrete inputs and
                                            // PRO_M_4GSS1_3RELAY_DIN10 devices are not polled
                                            // here. Every other type is queried with ASCII command
                                            // 37.
                                            if (p.Type != (ushort)DevicesType.PRO_M_4GSS1_3RELAY_DIN10)
                                            {
                                                // опрос состояния АЦП, КДВ-4 (37), PRO-M (38), PRO-M-4GSS1-сheck (79)...
                                                retry = -1;
                                                // retry starts at -1, so the request is sent up to
                                                // MaxRecieveRepeated + 1 times. With
                                                // MaxRecieveRepeated at 2, three attempts are made
                                                // before giving up.
                                                do
                                                {
                                                    retry++;

                                                    // Selects the argument of command 37 for each of the
                                                    // three known types.
                                                    switch (p.Type)
                                                    {
                                                        case (ushort)DevicesType.ADC_17: // 17 командный АЦП
                                                            ChanCounts = "010001";
                                                            break;
                                                        case (ushort)DevicesType.PRO_M_Din: // PRO_M 
                                                            ChanCounts = "000010";
                                                            break;
                                                        case (ushort)DevicesType.PRO_M_4GSS1_Diagnostics: // PRO_M-4GSS1-diagnostics
                                                            ChanCounts = "0000FF";
                                                            break;
                                                    }

                                                    // Transmit and receive happen under lock(Port), so a
                                                    // helper call from another thread cannot slip its
                                                    // request in between them.
                                                    lock (Port)
                                                    {
                                                        // The request has the form ':' + address text +
                                                        // ';37;' + argument + ';'. For example, with
                                                        // strAddress "5" and an ADC_17 it is
                                                        // ":5;37;010001;".
                                                        Port.Transmit(":" + p.strAddress + ";37;" + ChanCounts + ";");
                                                        ParcelIn = Port.Receive();
                                                    }
                                                }
                                                while ((ParcelIn == "") && (retry < Port.MaxRecieveRepeated));
                                                // If every attempt goes without a reply, the device
                                                // is counted as having missed one parcel.
                                                if (ParcelIn == "")
                                                {
                                                    p.MissingParcels++;
                                                    if (p.MissingParcels > 200)
                                                    {
                                                        p.MissingParcels = 200;
                                                    }
                                                    continue; // обрабатываем следующие данные
                                                }

                                                // распознание ответа
                                                bInput = Port.ParcelAnalize(ParcelIn, ref DevAddr, ref Preambula);
                                                // ParcelAnalize returns 0 for a reply it cannot
                                                // parse. Otherwise it fills DevAddr with the
                                                // sender's address and Preambula with the body.
                                                if (bInput == 0)
                                                {
                                                    // возможен сбой при обработке строки
                                                    p.MissingParcels++;
                                                    if (p.MissingParcels > 200)
                                                    {
                                                        p.MissingParcels = 200;
                                                    }
                                                    continue; // обрабатываем следующие данные
                                                }

                                                // данные предназначены для канала
                                                if (DevAddr != p.Address)
                                                {
                                                    // A reply from a different address is counted as a
                                                    // missed reply.
                                                    p.MissingParcels++;
                                                    if (p.MissingParcels > 200)
                                                    {
                                                        p.MissingParcels = 200;
                                                    }
                                                    continue; // обрабатываем следующие данные
                                                }

                                                if (Preambula.Length > 0)
                                                {
                                                    // A body starting with '$' is an error code from the
                                                    // device, and an empty body carries no data. Both
                                                    // count as misses.
                                                    if (Preambula[0] == '$')
                                                    {
                                                        p.MissingParcels++;
                                                        if (p.MissingParcels > 200)
                                                        {
                                                            p.MissingParcels = 200;
                                                        }
                                                        continue; // обрабатываем следующие данные
                                                    }
                                                }
                                                else
                                                {
                                                    p.MissingParcels++;
                                                    if (p.MissingParcels > 200)
                                                    {
                                                        p.MissingParcels = 200;
                                                    }
                                                    continue; // обрабатываем следующие данные
                                                }

                                                // Any valid reply resets the missed count and the
                                                // re-admission flag before decoding, so even a reply
                                                // whose fields decode poorly keeps the device
                                                // online.
                                                p.MissingParcels = 0;
                                                p.ReFreshLine = false;
                                                switch (p.Type)
                                                {
                                                    case (ushort)DevicesType.ADC_17: // 17 командный АЦП
                                                        // Each channel takes 10 hex characters of the body:
                                                        // 2 for the state and 8 for the float value. For
                                                        // example, channel 1 reads its state from characters
                                                        // 10 and 11 and its value from characters 12 to 19.
                                                        for (byte z = 0; z < p.Channal.Count; z++)
                                                        {
                                                            // A body too short for a channel's state or value
                                                            // marks that channel missing (State 99, LineState 1,
                                                            // value -11111), and decoding moves on to the next
                                                            // channel.
                                                            if (z*10+1 < Preambula.Length)
                                                            {
                                                                ParcelIn = Preambula.Substring(z*10, 2);
                                                                // StrToHex writes the decoded bytes through the
                                                                // pointer. When it returns false, the channel keeps
                                                                // its previous state.
                                                                if (Port.StrToHex(&bRetVal, ParcelIn, 2, 1) == true)
                                                                {
                                                                    ((PeriferalsClass.Channal_class)p.Channal[z]).State = bRetVal;
                                                                    ((PeriferalsClass.Channal_class)p.Channal[z]).LineState = 0;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                ((PeriferalsClass.Channal_class)p.Channal[z]).State = 99;
                                                                ((PeriferalsClass.Channal_class)p.Channal[z]).LineState = 1;
                                                                ((PeriferalsClass.Channal_class)p.Channal[z]).Value = -11111;
                                                                continue; // обрабатываем следующие данные
                                                            }

                                                            if (z*10+9 < Preambula.Length)
                                                            {
                                                                ParcelIn = Preambula.Substring(z*10+2, 8);
                                                                // The eight hex characters are decoded straight into
                                                                // the four bytes of tVal, which then becomes the
                                                                // channel value; on failure the old value stays.
                                                                if (Port.StrToHex((byte*)(&tVal), ParcelIn, 8, 1) == true)
                                                                {
                                                                    ((PeriferalsClass.Channal_class)p.Channal[z]).Value = tVal;
                                                                    ((PeriferalsClass.Channal_class)p.Channal[z]).LineState = 0;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                ((PeriferalsClass.Channal_class)p.Channal[z]).State = 99;
                                                                ((PeriferalsClass.Channal_class)p.Channal[z]).LineState = 1;
                                                                ((PeriferalsClass.Channal_class)p.Channal[z]).Value = -11111;
                                                                continue; // обрабатываем следующие данные
                                                            }
                                                        }
                                                        break;
                                                    case (ushort)DevicesType.PRO_M_Din: // PRO_M 
                                                        if (p.DInCount > 0)
                                                        {
                                                            // The first two hex characters form a byte of input
                                                            // bits, and channel z takes bit z for every z below
                                                            // DInCount. For example, "A5" sets channels 0, 2, 5
                                                            // and 7 to 1. As with the MODBUS masks, only
                                                            // channels 0 to 7 can see a set bit.
                                                            if (Port.StrToHex(&bRetVal, Preambula, 2, 1) == true)
                                                            {
                                                                for (byte z = 0; z < p.DInCount; z++)
                                                                {
                                                                    bInput = 1;
                                                                    bInput <<= z;
                                                                    bInput = (byte)(bRetVal & bInput);
                                                                    if (bInput == 0)
                                                                    {
                                                                        ((PeriferalsClass.Channal_class)p.Channal[z]).Value = 0;
                                                                    }
                                                                    else
                                                                    {
                                                                        ((PeriferalsClass.Channal_class)p.Channal[z]).Value = 1;
                                                                    }
                                                                    ((PeriferalsClass.Channal_class)p.Channal[z]).State = 0;
                                                                    ((PeriferalsClass.Channal_class)p.Channal[z]).LineState = 0;
                                                                }
                                                            }
                                                        }
                                                        break;
                                                    case (ushort)DevicesType.PRO_M_4GSS1_Diagnostics: // PRO_M-4GSS1-diagnostics
                                                        // The diagnostic body has fixed fields. Characters 8
                                                        // and 9 hold an input byte. Channels 0 to 2 each
                                                        // have a 2-character state and an 8-character float,
                                                        // at offsets 10, 20 and 30. Channels 3 and 4 have
                                                        // floats at 42 and 50. A body of 50 characters or
                                                        // fewer marks every channel missing.
                                                        if (Preambula.Length > 50)
                                                        {
                                                            ParcelIn = Preambula.Substring(10, 2);
                                                            Port.StrToHex(&bRetVal, ParcelIn, 2, 1);
                                                            ParcelIn = Preambula.Substring(12, 8);
                                                            Port.StrToHex((byte*)(&tVal), ParcelIn, 8, 1);

                                                            // Each decoded field is applied only if the device
                                                            // has that many channels, so a device with fewer
                                                            // channels ignores the extra fields.
                                                            if (p.Channal.Count > 0)
                                                            {
                                                                ((PeriferalsClass.Channal_class)p.Channal[0]).State = bRetVal;
                                                                ((PeriferalsClass.Channal_class)p.Channal[0]).Value = tVal;
                                                                ((PeriferalsClass.Channal_class)p.Channal[0]).LineState = 0;
                                                            }

                                                            ParcelIn = Preambula.Substring(20, 2);
                                                            Port.StrToHex(&bRetVal, ParcelIn, 2, 1);
                                                            ParcelIn = Preambula.Substring(22, 8);
                                                            Port.StrToHex((byte*)(&tVal), ParcelIn, 8, 1);

                                                            if (p.Channal.Count > 1)
                                                            {
                                                                ((PeriferalsClass.Channal_class)p.Channal[1]).State = bRetVal;
                                                                ((PeriferalsClass.Channal_class)p.Channal[1]).Value = tVal;
                                                                ((PeriferalsClass.Channal_class)p.Channal[1]).LineState = 0;
                                                            }

                                                            ParcelIn = Preambula.Substring(30, 2);
                                                            Port.StrToHex(&bRetVal, ParcelIn, 2, 1);
                                                            ParcelIn = Preambula.Substring(32, 8);
                                                            Port.StrToHex((byte*)(&tVal), ParcelIn, 8, 1);

                                                            if (p.Channal.Count > 2)
                                                            {
                                                                ((PeriferalsClass.Channal_class)p.Channal[2]).State = bRetVal;
                                                                ((PeriferalsClass.Channal_class)p.Channal[2]).Value = tVal;
                                                                ((PeriferalsClass.Channal_class)p.Channal[2]).LineState = 0;
                                                            }

                                                            // Channels 3 and 4 have no state field. Their state
                                                            // is 0 when the float decodes and 255 when it does
                                                            // not.
                                                            bRetVal = 0;
                                                            ParcelIn = Preambula.Substring(42, 8);
                                                            if (!Port.StrToHex((byte*)(&tVal), ParcelIn, 8, 1))
                                                            {
                                                                bRetVal = 255;
                                                            }
                                                            if (p.Channal.Count > 3)
                                                            {
                                                                ((PeriferalsClass.Channal_class)p.Channal[3]).State = bRetVal;
                                                                ((PeriferalsClass.Channal_class)p.Channal[3]).Value = tVal;
                                                                ((PeriferalsClass.Channal_class)p.Channal[3]).LineState = 0;
                                                            }

                                                            bRetVal = 0;
                                                            ParcelIn = Preambula.Substring(50, 8);
                                                            if (!Port.StrToHex((byte*)(&tVal), ParcelIn, 8, 1))
                                                            {
                                                                bRetVal = 255;
                                                            }
                                                            if (p.Channal.Count > 4)
                                                            {
                                                                ((PeriferalsClass.Channal_class)p.Channal[4]).State = bRetVal;
                                                                ((PeriferalsClass.Channal_class)p.Channal[4]).Value = tVal;
                                                                ((PeriferalsClass.Channal_class)p.Channal[4]).LineState = 0;
                                                            }

                                                            ParcelIn = Preambula.Substring(8, 2);
                                                            // Bits 0 and 1 of the input byte go to rGSS and rGA
                                                            // of the first PID block, and bits 4 and 5 to those
                                                            // of the second. For example, 0x21 gives
                                                            // PIDs[0].rGSS 1 and PIDs[1].rGA 1. Nothing is set
                                                            // unless at least two PID blocks exist.
                                                            if (Port.StrToHex(&bInput, ParcelIn, 2, 1) == true)
                                                            {
                                                                //ВХОД DIN
                                                                if (p.PIDs.Count > 1)
                                                                {
                                                                    ((PeriferalsClass.PIDreg_class)p.PIDs[0]).rGSS = (byte)(((bInput & 1) == 1) ? 1 : 0);
                                                                    ((PeriferalsClass.PIDreg_class)p.PIDs[0]).rGA = (byte)(((bInput & 2) == 2) ? 1 : 0);
                                                                    ((PeriferalsClass.PIDreg_class)p.PIDs[1]).rGSS = (byte)(((bInput & 0x10) == 0x10) ? 1 : 0);
                                                                    ((PeriferalsClass.PIDreg_class)p.PIDs[1]).rGA = (byte)(((bInput & 0x20) == 0x20) ? 1 : 0);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            foreach (PeriferalsClass.Channal_class ch in p.Channal)
                                                            {
                                                                ch.State = 99;
                                                                ch.LineState = 1;
                                                                ch.Value = -11111;
                                                            }
                                                        }
                                                        break;
                                                }
                                            }
                                        } // if ((_periferals.Type != PRO_M_4GSS1_3RELAY_DIN10) ...
                                } // конец цикла for периферийных устройст
                            }
                            catch (Exception err)
                            {
                                // An exception here abandons the remaining devices for this cycle;
                                // the computations below still run.
                                Variables.Constants_Enums.SetErrorEvent(Port, new ErrorEventArgs("Критическая ошибка в цикле чтения значений АЦП по СОМ-порту: " + err.Message, 0));
                            }
                        }
                        
                        // ВЫЧИСЛЕНИЕ ПЕРЬЕВ И УСТАВОК
                        try
                        {
                            // Pens are recomputed on every computing cycle, emulated or not. The
                            // flag tells RefreshPenValues which mode applies.
                            lock (Device.Pen.SyncRoot)
                            {
                                foreach (PenClass Pen in Device.Pen)
                                {
                                    if (!tRunning)
                                    {
                                        break;
                                    }
                                    ItsAlive = true;
                                    Pen.RefreshPenValues(Device.PenUstValEmul);
                                }
                            }
                        }
                        catch (Exception err)
                        {
                            Variables.Constants_Enums.SetErrorEvent(Port, new ErrorEventArgs("Критическая ошибка при вычислении Перьев и Уставок: " + err.Message, 0));
                        }
                        
                        // ОБРАБОТКА СОБЫТИЙ
                        try
                        {
                            // Events are refreshed after the pens of the same cycle. Each stage
                            // has its own try, so one failing stage does not stop the next.
                            lock (Device.Event.SyncRoot)
                            {
                                foreach (EventClass _Event in Device.Event)
                                {
                                    if (!tRunning)
                                    {
                                        break;
                                    }
                                    ItsAlive = true;
                                    _Event.RefreshEvent();
                                }
                            }
                        }
                        catch (Exception err)
                        {
                            Variables.Constants_Enums.SetErrorEvent(Port, new ErrorEventArgs("Критическая ошибка при вычислении Событий: " + err.Message, 0));
                        }
                        
                        // ОБРАБОТКА РЕЛЕ И ДИСКРЕТОВ. if ((Type == 4) || (Type == 6)) - персистенции
                        try
                        {
                            // Relay and discrete channel states are refreshed last, under the same
                            // list and channel locks that PenEmulThread takes for channel
                            // emulation.
                            lock (Device.Periferals.SyncRoot)
                            {
                                foreach (PeriferalsClass pClass in Device.Periferals)
                                {
                                    lock (pClass.Channal.SyncRoot)
                                    {
                                        foreach (PeriferalsClass.Channal_class Pchannal in pClass.Channal)
                                        {
                                            if (!tRunning)
                                            {
                                                break;
                                            }
                                            ItsAlive = true;
                                            Pchannal.RefreshRelayState();
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception err)
                        {
                            Variables.Constants_Enums.SetErrorEvent(Port, new ErrorEventArgs("Критическая ошибка при вычислении Реле: " + err.Message, 0));
                        }
                    }
                }
                // Signals StopThreads and the supervisor that polling has ended. The supervisor
                // starts a new polling worker if the internal port exists.
                Threads.General_interface = null;
            }
            #region <<< ДОПОЛНИТЕЛЬНЫЕ ПРОЦЕДУРЫ РАБОТЫ С COM-ПОРТОМ >>>
            // ПОСЫЛКА КОМАНД И ЧТЕНИЕ ДАННЫХ ИЗ COM-ПОРТА Controller 6.1
            public static bool WriteParameters(string Parcel)
            {
                // Sends a parameter-write request and reports success only when the reply body
                // begins with "$0". So "$0" gives true, while "$3", a lone "$" and any body
                // without '$' give false. The method also returns false for no port, a transmit
                // error, no reply after MaxRecieveRepeated + 1 attempts, an unparsable reply or
                // any exception.
                int retry;
                string DataIn;
                byte DevAddr = 0;
                string Data = "";

                if (Port == null)
                {
                    return false;
                }
                try
                {
                    retry = -1;
                    do
                    {
                        retry++;
                        // Each attempt holds the port only for its own transmit and receive, so
                        // the polling loop can use the port between retries.
                        lock (Port)
                        {
                            if (Port.Transmit(Parcel) != 0)
                            {
                                return false; // ошибка передачи данных
                            }
                            DataIn = Port.Receive();
                        }
                    }
                    while ((DataIn == "") && (retry < Port.MaxRecieveRepeated));

                    if (DataIn == "")
                    {
                        return false; // ошибка -нет данных от устройства/адреса ни к=до чего
                    }

                    if (Port.ParcelAnalize(DataIn, ref DevAddr, ref Data) == 0)
                    {
                        return false; // данные приняты некорректно
                    }
                    if (Data.Length > 1)
                    {
                        if (Data[0] == '$')
                        {
                            if (Data[1] == '0')
                            {
                                return true; // параметр записан успешно
                            }
                            else
                            {
                                return false; // параметр записать не удалось
                            }
                        }
                        else
                        {
                            return false; // какие-то данные вернулись - нас это не интересует
                        }
                    }
                    else
                    {
                        return false; // принято подозрительно мало данных
                    }
                }
                catch
                {
                    return false;
                }
            }

            /// <summary>
            /// Sends a read request and decodes the reply body by its length. A 4-character body
            /// becomes an unsigned 16-bit value in FloatData, an 8-character body a float in
            /// FloatData, and other lengths below 8 a byte in ByteData. Longer or empty bodies,
            /// failed conversions, no port, a transmit error or no reply all return false.
            /// </summary>
            public unsafe static bool ReadParameters(string Parcel, ref byte ByteData, ref double FloatData)
            {
                int retry;
                string DataIn;
                byte DevAddr = 0;
                string Data = "";
                float fData = 0;
                byte bData = 0;
                ushort hData = 0;

                if (Port == null)
                {
                    return false;
                }
                retry = -1;
                do
                {
                    retry++;
                    lock (Port)
                    {
                        if (Port.Transmit(Parcel) != 0)
                        {
                            return false; // ошибка передачи данных
                        }
                        DataIn = Port.Receive();
                    }
                }
                while ((DataIn == "") && (retry < Port.MaxRecieveRepeated));

                if (DataIn == "")
                {
                    return false; // ошибка -нет данных от устройства/адреса ни к=до чего
                }

                if (Port.ParcelAnalize(DataIn, ref DevAddr, ref Data) == 0)
                {
                    return false; // данные приняты некорректно
                }
                if (Data.Length > 0)
                {
                    if (Data.Length < 8)
                    {
                        if (Data.Length == 4)
                        {
                            if (Port.StrToHex((byte*)(&hData), Data, 4, 1) == false)
                            {
                                return false;
                            }
                            // The 16-bit result goes to FloatData; ByteData keeps the value the
                            // caller passed in.
                            FloatData = hData; // 2-байта - беззнаковое целое
                            return true;
                        }
                        else
                        {
                            if (Data.Length < 2)
                            {
                                // A single character is padded with a leading '0', so "A" is
                                // decoded as "0A".
                                Data = "0" + Data;
                            }
                            if (Port.StrToHex(&bData, Data, 2, 1) == false)
                            {
                                return false;
                            }
                            // A byte result goes to ByteData only, and FloatData keeps the
                            // caller's value. The caller therefore has to read the output that
                            // matches the reply it expects.
                            ByteData = bData; // 1-еи - беззнаковый байт
                            return true;
                        }
                    }
                    else
                    {
                        // Bodies longer than 8 characters are rejected rather than cut short.
                        if (Data.Length > 8)
                        {
                            return false;
                        }
                        if (Port.StrToHex((byte*)(&fData), Data, 8, 1) == false)
                        {
                            return false;
                        }
                        FloatData = fData; // 4-байта - плавающая точка
                        return true;
                    }
                }
                return false; // нет данных
            }

            /// <summary>
            /// Performs one request-reply exchange and returns the device's data as text, or an
            /// error string that starts with '$'. "$0" passes through as success, and other device
            /// error codes get a '2' prefix. No reply gives "$214", and an unparsable or empty
            /// reply gives "$215". A missing port or a failed transmit gives the blocked-operation
            /// code.
            /// </summary>
            public static string DirectExchange(string Transmit)
            {
                int retry;
                string DataIn;
                byte DevAddr = 0;
                string Data = "";

                if (Port == null)
                {
                    return "$" + ((byte)ErrorCode.BLOCKED_OPERATION_ERROR).ToString();
                }
                retry = -1;

                do
                {
                    retry++;
                    lock (Port)
                    {
                        if (Port.Transmit(Transmit) != 0)
                        {
                            return "$" + ((byte)ErrorCode.BLOCKED_OPERATION_ERROR).ToString();
                        }
                        DataIn = Port.Receive();
                    }
                }
                while ((DataIn == "") && (retry < Port.MaxRecieveRepeated));

                if (DataIn == "")
                {
                    return "$214";// нет данных
                }
                if (Port.ParcelAnalize(DataIn, ref DevAddr, ref Data) == 0)
                {
                    return "$215"; // данные приняты некорректно
                }
                if (Data.Length > 0)
                {

                    if (Data[0] == '$')
                    {
                        if (Data.Length > 1)
                        {
                            if (Data[1] == '0')
                            {
                                return "$0";
                            }
                            else
                            {
                                // The leading '$' is dropped before the code is prefixed. From
                                // "$5" the code "5" becomes "$205", and from "$12" the result is
                                // "$212".
                                Data = Data.Substring(1, Data.Length - 1);

                                if (Data.Length > 1)
                                {
                                    return "$2" + Data;
                                }
                                else
                                {
                                    return "$20" + Data;
                                }
                            }
                        }
                        else
                        {
                            return "$215"; // нет данных
                        }
                    }
                    else
                    {
                        // A body without a leading '$' is the device's data and is returned
                        // unchanged.
                        return Data; // данные корректны - передаем их в вызывающую процедуру
                    }
                }
                else
                {
                    return "$215"; // не корректные данные
                }
            }

            /// <summary>
            /// Sends a request and returns the raw reply from ReceiveSimple without its first two
            /// characters; for example, "ab1234" returns "1234". Replies of five characters or
            /// fewer, a missing port, a transmit error and no reply all give an empty string. No
            /// parsing or address check is done.
            /// </summary>
            public static string ReadParcel(string Parcel)
            {
                int retry;
                string DataIn = "";

                if (Port == null)
                {
                    return "";
                }
                retry = -1;

                do
                {
                    retry++;
                    lock (Port)
                    {
                        if (Port.Transmit(Parcel) != 0)
                        {
                            return "";
                        }
                        DataIn = Port.ReceiveSimple();
                    }
                }
                while ((DataIn == "") && (retry < Port.MaxRecieveRepeated));
                if (DataIn.Length > 5)
                {
                    return DataIn.Substring(2, DataIn.Length - 2);
                }
                return "";
            }
            #endregion
        }
        #endregion
        #endregion
    }
}
