/*
 * Recognition client that posts base64 images. GetPanState returns the whole envelope, or null
 * when the reply fails to parse, so callers can read State and Message themselves. The other
 * methods unwrap result and throw FenlavioAIException on a nonzero State.
 */
using Fenlavio.Entity;
using System;

namespace Fenlavio.Services
{
    public class Recognition : BaseService
    {
        public Recognition(string baseUri) : base(new Uri(baseUri)) { }

        /// <summary>
        /// 获取盘状态结果值
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public AIResponse<RecognitionRes> GetPanState(RecognitionDto dto)
        {
            return GetEntity<RecognitionRes>("/recognition/stream/judge_foreground/base64", dto);
        }

        public RecognitionRes Image(RecognitionDto dto)
        {
            return GetResult<RecognitionRes>("/recognition/image/base64_base64", dto);
        }

        /// <summary>
        /// 获取盘状态结果值
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public RecognitionRes GetDishState(RecognitionDto dto)
        {
            // Same endpoint as GetPanState, but a nonzero State throws instead of being returned
            // to the caller.
            return GetResult<RecognitionRes>("/recognition/stream/judge_foreground/base64", dto);
        }

        public JudgeForegroundRes GetDishState2(RecognitionDto dto)
        {
            return GetResult<JudgeForegroundRes>("/recognition/stream/judge_foreground", dto);
        }
    }
}
