@echo off
rem Installateur de démonstration du serveur stand-in : Aurora Racing 1.1.0
set "DIR=%LOCALAPPDATA%\Programs\SelnoZo\aurora"
set "KEY=HKCU\Software\Microsoft\Windows\CurrentVersion\Uninstall\SelnoZo.Aurora"
if /i not "%~1"=="/S" (echo Installation de Aurora Racing 1.1.0 & pause)
mkdir "%DIR%" 2>nul
(echo @echo off& echo echo Aurora Racing 1.1.0& echo timeout /t 20)>"%DIR%\aurora.cmd"
(echo @echo off& echo reg delete "%KEY%" /f& echo rd /s /q "%DIR%")>"%DIR%\uninstall.cmd"
reg add "%KEY%" /v DisplayName /d "Aurora Racing" /f >nul
reg add "%KEY%" /v DisplayVersion /d "1.1.0" /f >nul
reg add "%KEY%" /v InstallLocation /d "%DIR%" /f >nul
reg add "%KEY%" /v UninstallString /d "\"%DIR%\uninstall.cmd\"" /f >nul
