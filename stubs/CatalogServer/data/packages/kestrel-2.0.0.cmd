@echo off
rem Installateur de démonstration du serveur stand-in : Kestrel Studio 2.0.0
set "DIR=%LOCALAPPDATA%\Programs\SelnoZo\kestrel"
set "KEY=HKCU\Software\Microsoft\Windows\CurrentVersion\Uninstall\SelnoZo.Kestrel"
if /i not "%~1"=="/S" (echo Installation de Kestrel Studio 2.0.0 & pause)
mkdir "%DIR%" 2>nul
(echo @echo off& echo echo Kestrel Studio 2.0.0& echo timeout /t 20)>"%DIR%\kestrel.cmd"
(echo @echo off& echo reg delete "%KEY%" /f& echo rd /s /q "%DIR%")>"%DIR%\uninstall.cmd"
reg add "%KEY%" /v DisplayName /d "Kestrel Studio" /f >nul
reg add "%KEY%" /v DisplayVersion /d "2.0.0" /f >nul
reg add "%KEY%" /v InstallLocation /d "%DIR%" /f >nul
reg add "%KEY%" /v UninstallString /d "\"%DIR%\uninstall.cmd\"" /f >nul
