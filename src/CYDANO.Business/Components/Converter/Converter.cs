namespace CYDANO.Business.Components.Converter
{
    using ConsoleWrappers.FFMpegWrapper;

    using MediaLibrary.AVLib;
    using MediaLibrary.AVLib.Data;
    using MediaLibrary.Helpers;

    using CYDANO.Business.Helpers;
    using CYDANO.Shared;
    using CYDANO.Shared.Converters;
    using CYDANO.Shared.Data;
    using CYDANO.Shared.Data.Converter;
    using CYDANO.Shared.Data.Gui;
    using CYDANO.Shared.Delegates;
    using CYDANO.Shared.Delegates.Callbacks;
    using CYDANO.Shared.Delegates.EventHandlers;
    using CYDANO.Shared.Interfaces;
    using CYDANO.Shared.Utilities;

    using System;
    using System.Globalization;
    using System.IO;

    /// <summary>Конвертер</summary>
    public class Converter : IAsync
    {
        #region Fields

        /// <summary>Идентификатор задачи конвертации</summary>
        private readonly int taskId;

        /// <summary>Идентификатор проекции, к которой относится данная задача конвертации</summary>
        private readonly int projectionId;

        /// <summary>Параметры конвертации</summary>
        private readonly ConvertationSettings convertationSettings;

        /// <summary>Полное имя файла источника</summary>
        private readonly string sourceFileName;

        /// <summary>Полное имя файла приемника</summary>
        private readonly string targetFileName;

        /// <summary>Обертка для консольной версии ffmpeg</summary>
        private FFMpegWrapper ffmpegWrapper;

        /// <summary>Флаг, определяющий, закрыт конвертер, или нет</summary>
        private bool closed;

        /// <summary>Исключение, если в процессе конвертации оно возникло</summary>
        private Exception exception;

        /// <summary>
        /// Обработчик события, которое возникает при запросе потребности в действии пользователя
        /// </summary>
        private readonly UserActionRequieredCallback userActionRequieredCallback;

        /// <summary>Медиа-контекст файла источника</summary>
        private AVLibContext sourceMediaFileContext;

        #endregion

        #region Auxility Delegates

        /// <summary>
        /// Внутренний делегат, предоставляющий доступ к медиа-контексту источника, либо создающий его в случае обращения
        /// до его инициализации
        /// </summary>
        /// <returns>Медиа-контекст источника</returns>
        private delegate AVLibContext SourceMediaFileContextAccessor();

        #endregion

        #region Properties

        /// <summary>Получает или устанавливает значение свойства Closed</summary>
        public bool Closed
        {
            get
            {
                return closed;
            }

            // Setting Closed to true from outside blocks both RunAsync and CancelAsync.
            set
            {
                closed = value;
            }
        }

        /// <summary>Получает идентификатор задачи конвертации</summary>
        public int TaskId
        {
            get
            {
                return taskId;
            }
        }

        #endregion

        #region Constructors and destructors

        /// <summary>
        /// Конструктор, на основании данных медиа-файла, проекции и пользовательского ответчика
        /// (или происходит перезапись файла, или обработка исключения)
        /// </summary>
        /// <param name="taskId"> Идентификатор задачи конвертации </param>
        /// <param name="sourceFileName"> Полное имя файла источника </param>
        /// <param name="mediaFileProjection"> Описатель проекции </param>
        /// <param name="userActionRequieredCallback">Обработчик события, которое возникает при запросе потребности в действии пользователя</param>
        public Converter(int taskId, string sourceFileName, MediaFileProjection mediaFileProjection, UserActionRequieredCallback userActionRequieredCallback) : this(taskId, mediaFileProjection.Id, mediaFileProjection.ConvertationSettings, sourceFileName, mediaFileProjection.FileName, userActionRequieredCallback)
        {
            this.projectionId = mediaFileProjection.Id;
        }

        /// <summary>
        /// Конструктор, на основании данных медиа-файла, проекции и предварительно установленного ответчика
        /// (обработка исключения)
        /// </summary>
        /// <param name="taskId"> Идентификатор задачи конвертации </param>
        /// <param name="sourceFileName"> Полное имя файла источника </param>
        /// <param name="mediaFileProjection"> Описатель проекции </param>
        public Converter(int taskId, string sourceFileName, MediaFileProjection mediaFileProjection) : this (taskId, mediaFileProjection.Id, mediaFileProjection.ConvertationSettings, sourceFileName, mediaFileProjection.FileName, null)
        {
            this.projectionId = mediaFileProjection.Id;
        }

        /// <summary>
        /// Конструктор, на основании данных проекции и предварительно установленного ответчика
        /// (обработка исключения)
        /// </summary>
        /// <param name="taskId"> Идентификатор задачи конвертации </param>
        /// <param name="projectionId"> Идентификатор проекции </param>
        /// <param name="convertationSettings"> Настройки конвертации </param>
        /// <param name="sourceFileName"> Полное имя файла источника </param>
        /// <param name="targetFileName"> Полное имя файла приемника </param>
        public Converter(int taskId, int projectionId, ConvertationSettings convertationSettings, string sourceFileName, string targetFileName)
            : this(taskId, projectionId, convertationSettings, sourceFileName, targetFileName, null)
        {
        }

        /// <summary>
        /// Конструктор, на основании данных проекции и пользовательского ответчика
        /// (или происходит перезапись файла, или обработка исключения)
        /// </summary>
        /// <param name="taskId"> Идентификатор задачи конвертации </param>
        /// <param name="projectionId"> Идентификатор проекции </param>
        /// <param name="convertationSettings"> Настройки конвертации </param>
        /// <param name="sourceFileName"> Полное имя файла источника </param>
        /// <param name="targetFileName"> Полное имя файла приемника </param>
        /// <param name="userActionRequieredCallback">Обработчик события, которое возникает при запросе потребности в действии пользователя</param>
        public Converter(int taskId, int projectionId, ConvertationSettings convertationSettings, string sourceFileName, string targetFileName, UserActionRequieredCallback userActionRequieredCallback)
        {
            // Both identifiers must be 1 or greater; zero or negative values are rejected.
            if (taskId < 1)
            {
                throw new ArgumentException("taskId");
            }

            if (projectionId < 1)
            {
                throw new ArgumentException("projectionId");
            }

            if (convertationSettings == null)
            {
                throw new ArgumentNullException("convertationSettings");
            }

            if (string.IsNullOrEmpty(sourceFileName))
            {
                throw new ArgumentException("sourceFileName");
            }

            if (string.IsNullOrEmpty(targetFileName))
            {
                throw new ArgumentException("targetFileName");
            }

            // Must be assigned before the overwrite check below, because CheckAllowOverwrite reads
            // this field through UserActionHelper.
            this.userActionRequieredCallback = userActionRequieredCallback;
            // The source must exist at construction time. This check runs before the target is
            // touched, so a missing source never deletes the target.
            if (!File.Exists(sourceFileName))
            {
                throw new ConverterException(string.Format("File \"{0}\" not found", sourceFileName));
            }

            // The existing target is deleted here in the constructor, not in RunAsync. A
            // constructed converter has therefore already removed the old file, even if it is
            // never run. CheckAllowOverwrite throws the supplied ConverterException unless
            // overwriting is confirmed, so the delete is reached only after confirmation.
            if (File.Exists(targetFileName))
            {
                // Проверка на необходимость перезаписи файла
                this.CheckAllowOverwrite(
                    targetFileName,
                    new ConverterException(string.Format("File \"{0}\" already exists", targetFileName)));

                // подтверждение пользователя на перезапись имеется
                File.Delete(targetFileName);
            }
            
            this.taskId = taskId;
            this.projectionId = projectionId;
            this.convertationSettings = convertationSettings;
            this.sourceFileName = sourceFileName;
            this.targetFileName = targetFileName;
        }

        /// <summary>Проверка подтверждения на перезапись файла у пользователя</summary>
        /// <param name="targetFilename">Имя файла приемника</param>
        /// <param name="exc">Исключение, которое следует выбросить в случае, если пользовательский ответ не подтверждает перезапись</param>
        private void CheckAllowOverwrite(string targetFilename, Exception exc)
        {
            // The target name is passed as the single argument of the overwrite request.
            UserActionHelper.CheckUserAction(
                this,
                this.userActionRequieredCallback,
                UserActionType.OverwriteAsTargetFile,
                new []{ targetFilename},
                exc);
        }

        #endregion

        #region Methods

        /// <summary>Асинхронная конвертация</summary>
        public void RunAsync()
        {
            // closed is set only by the completion handler or the public setter. A converter
            // therefore runs once; after completion RunAsync throws.
            if (closed)
            {
                throw new InvalidOperationException("Converter is already closed");
            }

            // All three settings groups are required here. The argument builders dereference
            // OtherSettings and VideoSettings without further checks.
            if (convertationSettings == null
                || convertationSettings.AudioSettings == null
                || convertationSettings.VideoSettings == null
                || convertationSettings.OtherSettings == null)
            {
                throw new NullReferenceException();
            }

            SourceMediaFileContextAccessor mediaFileContextAccessor = this.GetSourceMediaFileContextAccessor();
            int startTime, duration;
            // This call opens the source context. The format context supplies start and duration
            // before any argument string is built.
            AVFormatContext formatContext = mediaFileContextAccessor().GetFormatContext();
            DurationHelper.GetStartAndDuration(convertationSettings.OtherSettings.StartTime, convertationSettings.OtherSettings.EndTime, formatContext.start_time, formatContext.duration, out startTime, out duration);

            string arguments;
            try
            {
                arguments = this.GetArgumentsString(mediaFileContextAccessor);
            }
            finally
            {
                // The context is closed whether or not building the arguments succeeded. The
                // ffmpeg process reads the source file itself.
                if (this.sourceMediaFileContext != null)
                {
                    // this.sourceMediaFileContext закрывается потому, что его назначение в конвертере - только 
                    // предоставлять данные для создания параметров конвертации. После инициализации
                    // параметров, успешной или нет, он больше не требуется
                    this.sourceMediaFileContext.Close();
                }
            }

            // The duration comes from the same DurationHelper call as the "-t" value, so with a
            // trimmed interval progress is measured against the kept part. The wrapper receives it
            // multiplied by 100; for example, 90 becomes 9000.
            this.ffmpegWrapper = new FFMpegWrapper(arguments, duration * 100);
            // Handlers are attached before the wrapper starts, so no progress or completion event
            // is raised without a subscriber.
            this.ffmpegWrapper.ProgressChanged += this.FFmpegWrapperProgressChanged;
            this.ffmpegWrapper.WorkCompleated += this.FFmpegWrapperWorkCompleated;
            this.ffmpegWrapper.RunAsync();
        }

        /// <summary>
        /// Метод для создания делегата, обеспечивающего доступ к медиа-контексту источника, создающего медиа-контекст
        /// в случае необходимости
        /// </summary>
        /// <returns>Делегат, обеспечивающий доступ к медиа-контексту источника, создающий медиа-контекст в случае необходимости</returns>
        private SourceMediaFileContextAccessor GetSourceMediaFileContextAccessor()
        {
            // The context is created on first use and kept in the field. All argument builders
            // therefore share one opened source file, and RunAsync can close that same instance
            // afterwards.
            return () => this.sourceMediaFileContext ?? (this.sourceMediaFileContext = new AVLibContext(this.sourceFileName));
        }

        /// <summary>Обработчик события завершения конвертации конвертером FFmpeg</summary>
        /// <param name="sender">Объект-источник</param>
        /// <param name="result">Результат выполнения задачи</param>
        private void FFmpegWrapperWorkCompleated(object sender, IAsyncWorkResult result)
        {
            // конвертер закрыт!
            this.closed = true;
            
            if (this.ffmpegWrapper.Exception != null)
            {
                // если в процессе конвертации возникло исключение, сохранить его в this.exception
                this.exception = new ConverterException(this.ffmpegWrapper.Exception.Message, this.ffmpegWrapper.Exception);
            }

            // With no subscribers, completion is still recorded in Closed and Exception.
            if (this.WorkCompleated != null)
            {
                this.WorkCompleated(this, new ConvertingResult(this.taskId, this.projectionId, result.Success, result.Cancelled));
            }
        }

        /// <summary>Обработчик изменения прогресса конвертации источника конвертером FFmpeg</summary>
        /// <param name="sender">Объект-источник</param>
        /// <param name="asyncProgress">Прогресс выполнения задачи</param>
        private void FFmpegWrapperProgressChanged(object sender, IAsyncProgress asyncProgress)
        {
            // The progress object keeps the task and projection identifiers, so one handler can
            // serve several converters.
            ConvertingProgress convertingProgress = new ConvertingProgress(taskId, projectionId, asyncProgress.Percents);
            
            if (this.ProgressChanged != null)
            {
                this.ProgressChanged(this, convertingProgress);
            }
        }

        /// <summary>Создание строки для запуска конвертации видеопотока</summary>
        /// <param name="videoSettings">Параметры конвертации видеопотока</param>
        /// <param name="mediaFileContextAccessor">Делегат для доступа к медиа-контексту источника</param>
        /// <returns>Строка для запуска конвертации видеопотока</returns>
        private static string GetVideoCodecString(VideoSettings videoSettings, SourceMediaFileContextAccessor mediaFileContextAccessor)
        {
            // если видео-настройки не установлены - то ничего конвертировать не следует
            if (videoSettings == null)
            {
                return string.Empty;
            }

            // удаление потока
            if (videoSettings.CodecId == VideoCodecId.NoVideoStream)
            {
                // "-vn" drops the video stream. "-vcodec copy" below passes it through without
                // re-encoding. Neither path opens the source context.
                return "-vn ";
            }

            // копирование потока
            if (videoSettings.CodecId == VideoCodecId.StreamCopy)
            {
                return "-vcodec copy ";
            }

            // "Same as source" leaves the codec empty here. It is filled from the source codec
            // name below when the source has a video stream.
            string vcString = videoSettings.CodecId != VideoCodecId.SameAsSource ? GuiHelper.GetVideoCodec(videoSettings.CodecId).ShortName : string.Empty;
            string rFrameRatesString = !videoSettings.Framerate.IsSameAsSource ? videoSettings.Framerate.ToString(true) : string.Empty;
            Resolution resolution = !videoSettings.Resolution.IsSameAsSource ? videoSettings.Resolution : new Resolution();
            string resolutionString = string.Empty;
            // A fixed bitrate yields no value here. The "-b" option is then omitted entirely when
            // the string is formatted.
            string bitrateValueString = !videoSettings.Bitrate.IsSameAsSource && !videoSettings.Bitrate.IsFixed ? videoSettings.Bitrate.ToString(true) : string.Empty;

            bool ignoreBitrateValue = false;
            bool ignoreResolution = false;
            bool ignoreFramerate = false;
            
            AVLibContext mediaFileContext = mediaFileContextAccessor();

            AVCodecContext videoCodecContext;
            AVStream videoStream;
            // If the source video codec context cannot be read, the video stream is dropped with
            // "-vn" instead of failing the whole conversion.
            try
            {
                videoCodecContext = mediaFileContext.GetVideoCodecContext();
            }
            catch
            {
                return "-vn ";
            }

            videoStream = mediaFileContext.GetVideoStream();

            // выбор режима обработки настроек видео
            // если пользователь выбрал поток на удаление, или на копирование - то никакой проверки настроек видео не производится
            if (videoSettings.CodecId == VideoCodecId.SameAsSource || videoSettings.Framerate.IsSameAsSource || videoSettings.Resolution.IsSameAsSource || videoSettings.Bitrate.IsSameAsSource)
            {
                if (!mediaFileContext.HasVideoStream)
                {
                    // если по какой-либо из проекций видео не настройки одинаковые с источником, или выбран кодек перезакодирования, файл не имеет видео-потока - выбросить исключение
                    if (!videoSettings.Framerate.IsSameAsSource || !videoSettings.Resolution.IsSameAsSource || !videoSettings.Bitrate.IsSameAsSource)
                    {
                        throw new InvalidOperationException(
                            "Can't apply selected video settings because source file has no video stream");
                    }

                    // если в runtime (например, проецируется в массовой конвертации) попался другой тип файла (в котором видео-поток зарезервирован, а использован, допустим, аудио-поток), то "-vn", так как видео-поток уже есть, а параметры этого потока неизвестны
                    if (videoSettings.CodecId == VideoCodecId.SameAsSource)
                    {
                        return "-vn ";
                    }
                }
                else
                {
                    if (videoSettings.CodecId == VideoCodecId.SameAsSource)
                    {
                        // в любом случае, если в этой проекции выбран видео-кодек "Как в источнике"
                        vcString = MarshalHelper.PtrToAVCodec(videoCodecContext.codec).name;
                    }
                    
                    if (videoSettings.Framerate.IsSameAsSource)
                    {
                        // если во всех проекциях видео-framerate "как в источнике"
                        ignoreFramerate = true;
                    }

                    if (videoSettings.Bitrate.IsSameAsSource)
                    {
                        // если во всех проекциях видео-битрейт "как в источнике"
                        ignoreBitrateValue = true;
                    }

                    if (videoSettings.Resolution.IsSameAsSource)
                    {
                        // если во всех проекциях видео-разрешение "как в источнике"
                        ignoreResolution = true;
                    }
                }
            }

            // The bitrate read from the file takes priority. The codec context value is used only
            // when that read returns 0.
            int bitrateFromSource = ConversionUtilities.GetVideoBitrate(mediaFileContext.MediaFile.FullName);
            
            if (bitrateFromSource == 0)
            {
                bitrateFromSource = videoCodecContext.bit_rate;
            }

            // если пользовательский битрейт больше, чем битрейт источника, то "как и в источнике"
            if (!ignoreBitrateValue && ConversionUtilities.IsFirstBitrateBigger(videoSettings.Bitrate.Value.Num / videoSettings.Bitrate.Value.Den * 1000, bitrateFromSource))
            {
                ignoreBitrateValue = true;
            }

            // если все-таки "как и в источнике", то выставляем битрейт в том, что есть в источнике
            if (ignoreBitrateValue && bitrateFromSource > 0)
            {
                // в поле может быть BitRate содержаться значение отличное от cтандартного.
                // В этом случае можем получить ошибку конвертирования , т.к. может получится - ошибка "Invalid bitrate value" при этом VirtualDub успешно читает параметр из файла
                bitrateValueString = bitrateFromSource.ToString(CultureInfo.InvariantCulture);
            }
                
            if (!ignoreFramerate)
            {
                double userFrameRate = 0;
                double sourceFrameRate = 0;
                // The frame rate is compared as a double; for example, 30000/1001 gives about
                // 29.97.
                userFrameRate = (double)videoSettings.Framerate.Value.Num / (double)videoSettings.Framerate.Value.Den;
                sourceFrameRate = (double)videoStream.r_frame_rate.num / (double)videoStream.r_frame_rate.den;

                // если пользовательский framerate хоть больше, чем framerate источника...
                if (userFrameRate > sourceFrameRate && userFrameRate > sourceFrameRate)
                {
                    // то "как в источнике"
                    ignoreFramerate = true;
                }
            }
            
            if (ignoreFramerate)
            {
                // The rate written is the source stream's r_frame_rate, not the rate from the
                // settings.
                rFrameRatesString = new Framerate(new Rational(videoStream.r_frame_rate.num, videoStream.r_frame_rate.den)).ToString(true);
            }
            
            if (!ignoreResolution)
            {
               // если пользовательское разрешение больше, чем разрешение источника...
               if (ConversionUtilities.IsFirstResolutionBigger(videoSettings.Resolution, new Resolution(videoCodecContext.width, videoCodecContext.height)))
               {
                  // то "как в источнике"
                  ignoreResolution = true;
               }
               else
               {
                  // если выбор не "как в источнике" - то:
                  if (!videoSettings.FixedResolution)
                  {
                     // адаптация разрешения под размер источника
                     resolution = ConversionUtilities.AdjustResolution(
                        videoSettings.Resolution,
                        new Resolution(videoCodecContext.width, videoCodecContext.height));
                  }
                  else
                  {
                     // иначе - то, что выбрал пользователь
                     resolution = videoSettings.Resolution;
                  }
               }
            }

            if (ignoreResolution)
            {
               resolution = new Resolution(videoCodecContext.width, videoCodecContext.height);
            }

            resolutionString = resolution.ToString(true);

            // расчет пропорций сторон для корректного изменения геометрии видео-потока, исходя из вычисленных пользовательских настроек
            int widthAfter = 0, heightAfter = 0;
            // Reduces (width × SAR.num) / (height × SAR.den) of the source to a fraction whose
            // parts do not exceed 2^20, giving the source display aspect. For example, 720x480
            // with SAR 8/9 gives 5760/4320, which reduces to 4:3.
            AVLibInterop.av_reduce(
                ref widthAfter,
                ref heightAfter,
                videoCodecContext.width * videoCodecContext.sample_aspect_ratio.num,
                videoCodecContext.height * videoCodecContext.sample_aspect_ratio.den,
                1048576); // 2 в двадцатой степени

            // An unknown sample aspect ratio has numerator 0, so the reduced width is 0. The raw
            // source size is used instead; for example, 640x360 then gives "-aspect 640:360".
            if (widthAfter == 0)
            {
                widthAfter = videoCodecContext.width;
                heightAfter = videoCodecContext.height;
            }

            // -s and setdar both take the computed target size, while -aspect takes the source
            // display aspect from av_reduce. With a fixed bitrate the whole " -b" option is left
            // out rather than written empty.
            string codecString = string.Format(
                "-vcodec {0} -r {1} -s {2}{3}{4} -vf setdar={5} -aspect {6} ",
                vcString, // vcString - first param
                rFrameRatesString, // second param
                resolutionString, // third param
                videoSettings.Bitrate.IsFixed ? string.Empty : string.Format(" -b {0}", bitrateValueString),
                videoSettings.Deinterlace ? " -deinterlace" : string.Empty,
                resolution.Width.ToString() + ":" + resolution.Height.ToString(),
                widthAfter.ToString() + ":" + heightAfter.ToString());

            return codecString;
        }

        /// <summary>Создание строки для запуска конвертации аудиопотока</summary>
        /// <param name="audioSettings">Параметры конвертации аудиопотока</param>
        /// <param name="mediaFileContextAccessor">Делегат для доступа к медиа-контексту файла источника</param>
        /// <returns>Строка для запуска конвертации аудиопотока</returns>
        private static string GetAudioCodecString(AudioSettings audioSettings, SourceMediaFileContextAccessor mediaFileContextAccessor)
        {
            // если аудио-настройки не установлены - то ничего конвертировать не следует
            if (audioSettings == null)
            {
                return string.Empty;
            }

            // удаление потока
            if (audioSettings.CodecId == AudioCodecId.NoAudioStream)
            {
                // "-an" drops the audio stream and "-acodec copy" passes it through. Neither path
                // opens the source context.
                return "-an ";
            }

            // копирование потока
            if (audioSettings.CodecId == AudioCodecId.StreamCopy)
            {
                return "-acodec copy ";
            }

            string acString = audioSettings.CodecId != AudioCodecId.SameAsSource
                           ? GuiHelper.GetAudioCodec(audioSettings.CodecId).ShortName
                           : string.Empty;

            string sampleRateString = !audioSettings.SampleRate.IsSameAsSource ? audioSettings.SampleRate.ToString(true) : string.Empty;
            string channelsString = !audioSettings.Channels.IsSameAsSource ? audioSettings.Channels.ToString(true) : string.Empty;
            string bitrateValueString = !audioSettings.Bitrate.IsSameAsSource && !audioSettings.Bitrate.IsFixed ? audioSettings.Bitrate.ToString(true) : string.Empty;

            bool ignoreBitrateValue = false;
            
            AVLibContext mediaFileContext = mediaFileContextAccessor();
            // Without an audio stream, no audio options are added to the command line.
            if (!mediaFileContext.HasAudioStream)
            {
                return string.Empty;
            }

            AVCodecContext audioCodecContext = mediaFileContext.GetAudioCodecContext();

            // выбор режима обработки настроек аудио
            // если пользователь выбрал поток на удаление, или на копирование - то никакой проверки настроек аудио не производится
            if (audioSettings.CodecId == AudioCodecId.SameAsSource || audioSettings.SampleRate.IsSameAsSource || audioSettings.Channels.IsSameAsSource || audioSettings.Bitrate.IsSameAsSource)
            {
                if (!mediaFileContext.HasAudioStream)
                {
                    // если по какой-либо из проекций аудио-настройки одинаковые с источником, или выбран кодек перезакодирования, файл не имеет аудио-потока - выбросить исключение
                    if (!audioSettings.SampleRate.IsSameAsSource || !audioSettings.Channels.IsSameAsSource || !audioSettings.Bitrate.IsSameAsSource)
                    {
                        throw new InvalidOperationException(
                            "Can't apply selected audio settings because source file has no audio stream");
                    }

                    // если в runtime (например, проецируется в массовой конвертации) попался другой тип файла (в котором аудио-поток зарезервирован, а использован, допустим, видео-поток), то "-an", так как аудио-поток уже есть, а параметры этого потока неизвестны
                    if (audioSettings.CodecId == AudioCodecId.SameAsSource)
                    {
                        return "-an ";
                    }
                }
                else
                {
                    if (audioSettings.CodecId == AudioCodecId.SameAsSource)
                    {
                        // в любом случае, если в этой проекции выбран аудио-кодек "Как в источнике"
                        acString = audioCodecContext.codec_name;
                    }

                    if (audioSettings.SampleRate.IsSameAsSource)
                    {
                        // если во всех проекциях аудио-samplerate "как в источнике"
                        sampleRateString = new SampleRate(audioCodecContext.sample_rate).ToString(true);
                    }

                    if (audioSettings.Bitrate.IsSameAsSource)
                    {
                        // если во всех проекциях аудио-битрейт "как в источнике"
                        ignoreBitrateValue = true;
                    }

                    if (audioSettings.Channels.IsSameAsSource)
                    {
                        // если во всех проекциях аудио-каналы "как в источнике"
                        channelsString = new Channels(audioCodecContext.channels).ToString(true);
                    }
                }
            }

            // если пользовательский битрейт больше, чем битрейт источника, то "как и в источнике"
            if (!ignoreBitrateValue && ConversionUtilities.IsFirstAudioBitrateBigger(audioSettings.Bitrate.Value.Num / audioSettings.Bitrate.Value.Den * 1000, audioCodecContext.bit_rate))
            {
                ignoreBitrateValue = true;
            }

            // если все-таки "как и в источнике", то выставляем битрейт в том, что есть в источнике
            if (ignoreBitrateValue)
            {
                bitrateValueString = audioCodecContext.bit_rate.ToString();
            }

            string codecString = string.Format(
                "-acodec {0} -ar {1} -ac {2}{3} ",
                acString,
                sampleRateString,
                channelsString,
                audioSettings.Bitrate.IsFixed ? "" : string.Format(" -ab {0}", bitrateValueString));

            return codecString;
        }

        /// <summary>
        /// Получение строки с аргументами для запуска процесса FFmpeg.exe
        /// </summary>
        /// <param name="mediaFileContextAccessor"> Делегат для доступа к медиа-контексту источника </param>
        /// <returns>Cтрока с аргументами для запуска процесса FFmpeg.exe</returns>
        private string GetArgumentsString(SourceMediaFileContextAccessor mediaFileContextAccessor)
        {
            // The placeholders are not in textual order. The source path {0} comes first after -i
            // and the target path {1} is always last. The interval, preset, audio and video
            // options sit between them, so they apply to the output.
            string argumentsString = string.Format(
                    "-i \"{0}\" -f {2} {3}{4}{5}{6}\"{1}\"",
                    sourceFileName /* The path of the source file - first in argument string */,
                    targetFileName /* The path of the target file - last in argument string */,
                    GuiHelper.GetFormat(convertationSettings.FormatId).ShortName /* The output format of the target file */,
                    GetStartAndDurationString(convertationSettings.OtherSettings, mediaFileContextAccessor), /* Start and duration */
                    GetPresetString(convertationSettings), /* The preset string */
                    GetAudioCodecString(convertationSettings.AudioSettings, mediaFileContextAccessor), /* The audio encoding settings */
                    GetVideoCodecString(convertationSettings.VideoSettings, mediaFileContextAccessor)); /* The video encoding settings */

            return argumentsString;
        }

        /// <summary>Создает строку с пресетами</summary>
        /// <param name="convertationSettings">Настройки конвертации</param>
        /// <returns>Строка с пресетами</returns>
        private static string GetPresetString(ConvertationSettings convertationSettings)
        {
            // Only the first matching rule supplies a preset. For example, the Mpeg format with
            // Mpeg2Video gets MpegFormatBufSizeFix, not Default, because the format check comes
            // before the codec list.
            if (convertationSettings.VideoSettings.CodecId == VideoCodecId.Mpeg4iPad)
            {
                return string.Format(
                    "{0} ",
                    PresetHelper.GetPresetString(PresetHelper.PresetType.H264iPadOptimized));
            }
            
            // The DV fix applies only to exactly 720x480. Any other DV size falls through to the
            // later checks.
            if (convertationSettings.VideoSettings.CodecId == VideoCodecId.Dv && convertationSettings.VideoSettings.Resolution != null && convertationSettings.VideoSettings.Resolution.Width == 720 && convertationSettings.VideoSettings.Resolution.Height == 480)
            {
                return string.Format(
                    "{0} ",
                    PresetHelper.GetPresetString(PresetHelper.PresetType.DVPixelFormatFix));
            }

            if (convertationSettings.FormatId == FormatId.Mpeg)
            {
                return string.Format(
                    "{0} ",
                    PresetHelper.GetPresetString(
                        PresetHelper.PresetType.MpegFormatBufSizeFix));
            }

            if (convertationSettings.VideoSettings.CodecId == VideoCodecId.Mjpeg
                || convertationSettings.VideoSettings.CodecId == VideoCodecId.Mpeg1Video
                || convertationSettings.VideoSettings.CodecId == VideoCodecId.Mpeg2Video
                || convertationSettings.VideoSettings.CodecId == VideoCodecId.Mpeg4
                || convertationSettings.VideoSettings.CodecId == VideoCodecId.H263
                || convertationSettings.VideoSettings.CodecId == VideoCodecId.H264X264)
            {
                return string.Format(
                    "{0} ",
                    PresetHelper.GetPresetString(PresetHelper.PresetType.Default));
            }

            return "";
        }

        /// <summary>Получение строки с сохраняемым интервалом данных</summary>
        /// <param name="otherSettings">Другие параметры конвертации</param>
        /// <param name="mediaFileContextAccessor">Делегат для доступа к медиа-контексту файла источника</param>
        /// <returns>Строка с сохраняемым интервалом данных</returns>
        private static string GetStartAndDurationString(OtherSettings otherSettings, SourceMediaFileContextAccessor mediaFileContextAccessor)
        {
            if (otherSettings == null)
            {
                throw new ArgumentNullException("otherSettings");
            }

            // Without both bounds no seek options are written. The source context is not needed on
            // this path.
            if (otherSettings.StartTime == null && otherSettings.EndTime == null)
            {
                return string.Empty;
            }

            if (mediaFileContextAccessor == null)
            {
                throw new ArgumentNullException("mediaFileContextAccessor");
            }

            AVLibContext mediaFileContext = mediaFileContextAccessor();
            AVFormatContext formatContext = mediaFileContext.GetFormatContext();
            
            int start, duration;
            DurationHelper.GetStartAndDuration(otherSettings.StartTime, otherSettings.EndTime, formatContext.start_time, formatContext.duration, out start, out duration);

            // Start and duration are written exactly as DurationHelper returns them, as integers.
            return string.Format("-ss {0} -t {1} ", start, duration);
        }

        /// <summary>Асинхронное прерывание конвертации</summary>
        /// <exception cref="System.InvalidOperationException">
        /// Конвертер уже закрыт
        /// </exception>
        /// <exception cref="System.NullReferenceException">
        /// Внутренний обработчик вывода конвертера FFMpeg не создан
        /// </exception>
        public void CancelAsync()
        {
            // Cancelling is possible only between RunAsync and completion.
            if (this.closed)
            {
                throw new InvalidOperationException("Converter is already closed");
            }

            // Before RunAsync there is no wrapper, so cancelling an unstarted converter throws.
            if (this.ffmpegWrapper == null)
            {
                throw new NullReferenceException("ffmpegWrapper");
            }

            this.ffmpegWrapper.CancelAsync();
        }

        #endregion

        #region Implementation of IAsync

        /// <summary>"Событие, сигнализирующее об изменении прогресса конвертации"</summary>
        public event ProgressChangedHandler ProgressChanged;

        /// <summary>"Событие, сигнализирующее об окончании конвертации"</summary>
        public event WorkCompleatedHandler WorkCompleated;

        #endregion
        
        /// <summary>Получает исключение, если в процессе конвертации оно возникло</summary>
        public Exception Exception
        {
            get
            {
                return exception;
            }

            // The converter sets this only when the ffmpeg wrapper reports an exception; after a
            // successful run it stays null unless set from outside.
            set
            {
                exception = value;
            }
        }
    }
}
