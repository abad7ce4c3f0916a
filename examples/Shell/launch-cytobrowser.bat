@echo off
rem Stand-in for the launcher of the results browser, another program that cannot be had. The QC screen's
rem View in Browser writes the list of the selected result files to the results-file-list folder
rem (ResultsFileListPath in SystemConfiguration.xml: data\ResultsFileLists next to the exe) and starts this
rem file from the application's folder. This opens the newest list there with its default program.
for /f "delims=" %%f in ('dir /b /a-d /o-d "%~dp0data\ResultsFileLists\resultsfiles*.xml"') do (
    start "" "%~dp0data\ResultsFileLists\%%f"
    goto :eof
)
