/*
 * One progress report of the OCR pipeline: a stage title and a message.
 */
namespace BeldeRia.Core.Services;

public sealed record SmartOcrProgressUpdate(string Title, string Message);
