#!/usr/bin/env bash
# Stand-in host for the service (see README, "Stand-ins"): starts PostgreSQL 15 with the password that
# appsettings.json uses, and bind-mounts a folder under /mnt as the data drive. Safe to run again. Needs root.
set -euo pipefail
DRIVE_SOURCE=${ARCHIVE_DRIVE_SOURCE:-/var/lib/archive-drive}
DRIVE_MOUNT=${ARCHIVE_DRIVE_MOUNT:-/mnt/archive-drive}

if ! command -v pg_ctlcluster >/dev/null || [ ! -d /etc/postgresql/15/main ]; then
    apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q postgresql-15
fi
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start
for _ in $(seq 30); do pg_isready -q -h localhost && break; sleep 1; done
su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD 'postgres';\""

mkdir -p "$DRIVE_SOURCE" "$DRIVE_MOUNT"
mountpoint -q "$DRIVE_MOUNT" || mount --bind "$DRIVE_SOURCE" "$DRIVE_MOUNT"
